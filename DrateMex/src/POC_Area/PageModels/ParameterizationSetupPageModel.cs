/*
 * Declares a page model that adds nothing to BasePageModel except a parameterless constructor, so
 * all of its state and behaviour come from the base class.
 */
using DrateMex.Classes;
using DrateMex.Helpers;
using DrateMex.Models;
using DrateMex.Resources.Localization;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Plugin.CrossLogger;
using DrateMex.Classes.ParameterizationConfiguration;
using Xamarin.Forms;
using Xamarin.Essentials;
using System.Reactive.Linq;
using System.Reactive.Concurrency;
using PlugCommandApi.Classes.Models.IoTCore.GenericExtensions;
using System.Reactive;
using PlugCommandApi.Queuing;
using PlugCommandApi.Classes.BTPlug;
using PlugCommandApi.Classes.Models.IoTCore.Request;
using PlugCommandApi.Classes.Models.IoTCore.Response;

namespace DrateMex.POC_Area.PageModels
{
    /// <summary>
    /// Has the default internal accessibility, unlike the public page models beside it, so only
    /// code in the same assembly can reference it.
    /// </summary>
    class ParameterizationSetupPageModel : BasePageModel
    {
        /// <summary>
        /// The body is empty; only the implicit base constructor call does any work.
        /// </summary>
        public ParameterizationSetupPageModel()
        {
        }
    }
}
