/*
 * Shares localization state: a culture, a resource base name and a lazily built ResourceManager
 * that reads this assembly.
 */
using System;
using System.Globalization;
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
            () => new ResourceManager(zennetraResourceId, typeof(zennetraResourcesManager).GetTypeInfo().Assembly));
    }
}
