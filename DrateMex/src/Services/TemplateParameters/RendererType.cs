/*
 * The control types of TemplateUIComponentProvider.GetControlForParameter that the template
 * helper tells apart: a system-command button, and the read-only control a parameter shows
 * when the menu is not editable.
 */
namespace DrateMex.Services.TemplateParameters
{
    public enum RendererType
    {
        Button = 3,
        Normal = 8
    }
}
