/*
 * A callback contract that hands an implementer both the previous and the newly picked date.
 */
using System;

namespace DrateMex.Controls
{
    public interface OnCustomPickerDateSelected
    {
        void OnDateSelected(DateTime oldDate, DateTime newDate);
    }
}
