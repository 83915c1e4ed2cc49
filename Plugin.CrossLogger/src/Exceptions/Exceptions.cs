/*
 * Two exception types for an uninitialized state; Log throws ApiNotInitializedException before
 * Init, and each type supplies a default message.
 */
using System;
namespace Plugin.CrossLogger.Exceptions
{
  class ApiNotInitializedException : Exception
  {

    public ApiNotInitializedException(string message = "Api is not initialized") : base(message)
    {
    }
  }
  public class AppCenterNotInitializedException : Exception
  {
    public AppCenterNotInitializedException(string message = "AppCenter SDK is not initialized") : base(message)
    {
    }
  }

}
