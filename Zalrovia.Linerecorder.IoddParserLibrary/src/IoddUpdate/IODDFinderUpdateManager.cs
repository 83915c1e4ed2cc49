/*
 * Keeps one process-wide timestamp for the last IODDFinder JSON update, reached through a shared
 * instance created on first request, plus a public static flag. The timestamp is static, so every
 * instance reads and writes the same value.
 */
using System;

namespace Zalrovia.Linerecorder.IoddParserLibrary.IoddUpdate
{
    class IODDFinderUpdateManager
    {
        public IODDFinderUpdateManager()
        {
        }

        static IODDFinderUpdateManager instance = null;
        /// <summary>
        /// Set once when the type is first initialized, so until setIODDFinderJSONUpdateTime is
        /// called the getter returns that moment.
        /// </summary>
        static DateTime lastUpdatedTime = DateTime.Now;
        public static Boolean IsBackendStart = false;

        public static IODDFinderUpdateManager getIODDFinderUpdateManager()
        {
            if (instance == null)
            {
                instance = new IODDFinderUpdateManager();
            }
            return instance;
        }

        public void setIODDFinderJSONUpdateTime(DateTime time)
        {
            lastUpdatedTime = time;
        }

        public DateTime getIODDFinderJSONUpdateTime()
        {
            return lastUpdatedTime;
        }

    }
}
