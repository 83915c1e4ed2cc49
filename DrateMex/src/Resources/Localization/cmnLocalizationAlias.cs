/*
 * The code names the resource class by the last part of its namespace (cmnLocalization.pvrResource.Key)
 * under any using; this alias makes that name resolve in every file.
 */
global using cmnLocalization = DrateMex.Resources.Localization.cmnLocalization;
