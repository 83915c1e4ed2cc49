/*
 * Device kinds for URL lookup; SerialPlug equals InlinePlug, so both match alike.
 */
namespace PlugCommandApi.Classes.Enums
{
   public  enum DeviceType
    {
        MultiPlug,
        InlinePlug,
        Both,
        SerialPlug = InlinePlug
    }
}
