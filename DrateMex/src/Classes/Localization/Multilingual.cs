/*
 * Exposes one lazily created IMultilingual, which is always a Culture, through Current.
 */
using DrateMex.Interfaces;
using System;

namespace DrateMex.Classes.Localization
{
    /// <summary>
    /// Class Multilingual.
    /// </summary>
    public class Multilingual
    {
        /// <summary>
        /// PublicationOnly lets several threads run the factory at once on first access, but all of
        /// them see the single published result.
        /// </summary>
        static readonly Lazy<IMultilingual> Implementation = new Lazy<IMultilingual>(() => CreateMultilingual(), System.Threading.LazyThreadSafetyMode.PublicationOnly);

        /// <summary>
        /// Gets the current.
        /// </summary>
        /// <value>The current.</value>
        public static IMultilingual Current
        {
            get
            {
                IMultilingual ret = Implementation.Value;
                if (ret == null)
                {
                    throw NotImplementedInReferenceAssembly();
                }
                return ret;
            }
        }

        static IMultilingual CreateMultilingual()
        {
            return new Culture();
        }

        /// <summary>
        /// Returns the exception rather than throwing it, so that the throw comes from the Current
        /// getter.
        /// </summary>
        internal static Exception NotImplementedInReferenceAssembly()
        {
            return new NotImplementedException("This functionality is not implemented.");
        }
    }
}
