namespace DrateMex.Services.GenericParameters
{
    /// <summary>
    /// Control types
    /// </summary>
    public class ControlType
    {
        /// <summary>
        /// Entry control with navigation icon.
        /// </summary>
        public const int Entry = 1;

        /// <summary>
        /// Drop down control with navigation icon.
        /// </summary>
        public const int DropDown = 2;

        /// <summary>
        /// Button control.
        /// </summary>
        public const int Button = 3;

        /// <summary>
        /// Dropdown with edit field.
        /// </summary>
        public const int DropDownWithEditField = 4;

        /// <summary>
        /// Entry control with range.
        /// </summary>
        public const int EntryWithRange = 5;

        /// <summary>
        /// Switch control.
        /// </summary>
        public const int Switch = 6;

        /// <summary>
        /// Overview title table view cell control.
        /// </summary>
        public const int OverviewTitle = 7;

        /// <summary>
        /// Readonly control textbox type.
        /// </summary>
        public const int Readonly = 8;

        /// <summary>
        /// Readonly control without binding value.
        /// </summary>
        public const int ReadonlyWithoutBinding = 9;

        /// <summary>
        /// Dropdown control with edit field and range.
        /// </summary>
        public const int DropDownWithEditFieldWithRange = 11;

        /// <summary>
        /// Overview tile with control.
        /// </summary>
        public const int OverviewTileWithControl = 12;

        /// <summary>
        /// Datepicker with navigation icon.
        /// </summary>
        public const int Datepicker = 10;

    }
}
