/*
 * Shares localization state: a culture, a resource base name and a lazily built ResourceManager
 * that reads the loaded assembly holding that resource (the app's), else this assembly.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Resources;

namespace UIComponent.Shared
{
    public static class zennetraResourcesManager
    {
        public static CultureInfo zennetraCultureInfo;

        public static string zennetraResourceId = "DrateMex.Resources.Localization.cmnLocalization.pvrResource";

        /// <summary>
        /// The name is read on the first access to Value, so changing zennetraResourceId afterwards
        /// has no effect.
        /// </summary>
        public static readonly Lazy<ResourceManager> ResManager = new Lazy<ResourceManager>(
            () => new ResourceManager(zennetraResourceId,
                AppDomain.CurrentDomain.GetAssemblies().FirstOrDefault(a => !a.IsDynamic && a.GetManifestResourceNames().Contains(zennetraResourceId + ".resources"))
                ?? typeof(zennetraResourcesManager).GetTypeInfo().Assembly));
    }
}
