using DrateMex.Models.cmnModels;

namespace DrateMex.Models
{
    /// <summary>
    /// Define a Localization Entry Modell
    /// </summary>
    public class Localization : BaseModel
    {
        #region const/dest
        /// <summary>
        /// default const
        /// </summary>
        public Localization()
            : base()
        {
        }
        #endregion

        #region properties
        /// <summary>
        /// Gets or sets the Culture
        /// </summary>
        public string Culture { get; set; }
        /// <summary>
        /// Gets or sets the Name
        /// </summary>
        public string Name { get; set; }
        /// <summary>
        /// Gets or sets the Abbrevation
        /// </summary>
        public string Abbreviation { get; set; }
        #endregion
    }
}
