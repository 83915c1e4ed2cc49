/*
 * Exports the connected sensor's parameters to an .lrp file. The vendor and device ids come from
 * ProcessValueParser. The IODD service supplies the product name and the parameter edit entries,
 * and values the user has edited overwrite those entries, with a gradient/offset conversion where
 * a rule exists. ParameterFileExporter turns the result into bytes. SaveLRPFile writes them under
 * a free file name, then ShowCompletePopup records the file in the database and offers to share
 * it. ExportLRP must create _parameterFileExporter first, because saving and the popup both read
 * its _documentName.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Zalrovia.Linerecorder.IoddParserLibrary;
using Zalrovia.Linerecorder.IoddParserLibrary.DataEntries;
using Plugin.CrossLogger;
using Xamarin.Essentials;
using Xamarin.Forms;
using DrateMex.Classes.BTPlug.ProcessValueParser;
using DrateMex.Classes.GenericParameterization.Models;
using DrateMex.Classes.ParameterizationConfiguration;
using DrateMex.Classes.Utility;
using DrateMex.Models;
using DrateMex.Pages;
using DrateMex.Resources.Localization;
using DrateMex.Services;
using DrateMex.Services.GenericParameters;
using DrateMex.Services.TemplateParameters;
using Rg.Plugins.Popup.Services;
using ParameterDto = DrateMex.Classes.GenericParameterization.Models.ParameterDto;
using ParameterMenuDto = DrateMex.Classes.GenericParameterization.Models.ParameterMenuDto;

namespace DrateMex.Classes.LRPExport
{
    public class ParameterFileExportHelper
    {
        private const string FILESUFFIX = ".lrp";
        private const string PathFix = " /moneo_blue/LRPFiles";
        private const string PrefixText = "LRP File \"";
        private readonly ITemplateParametersProvider _templateParametersProvider;
        private readonly IGenericParametersProvider _genericParametersProvider;
        /// <summary>
        /// Single shared instance, created on the first read of Instance and reused after that.
        /// </summary>
        private static ParameterFileExportHelper _instance;
        private ParameterFileExporter _parameterFileExporter;

        public static ParameterFileExportHelper Instance 
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new ParameterFileExportHelper();
                }
                return _instance;
            }
        }

        /// <summary>
        /// Resolves both providers once, so the instance holds them for its whole lifetime.
        /// </summary>
        private ParameterFileExportHelper()
        {
            _templateParametersProvider = ServiceProvider.Resolve<ITemplateParametersProvider>();
            _genericParametersProvider = ServiceProvider.Resolve<IGenericParametersProvider>();
        }

        /// <summary>
        /// Raised only from ExportLRP's catch block, with a SingleDataEventArgs that wraps an
        /// ErrorCodes object.
        /// </summary>
        public event EventHandler OnLRPFileExportErrorOccuredHandler;

        private void OnLRPFileExportError(ErrorCodes exportError)
        {
            OnLRPFileExportErrorOccuredHandler?.Invoke(this,
                new SingleDataEventArgs(exportError));
        }

        public void ExportLRP()
        {
            // Called before the try block so that the catch block can still put the device and
            // vendor ids into its message.
            var deviceDetailsFromPV = GetDeviceDetails();
            try
            {
               // ProductId is not set by GetDeviceDetails, so it is passed unset here and then
               // replaced by the product name for these ids in the current UI culture.
               deviceDetailsFromPV.ProductId = IoddServiceFactory.GetInstance().GetIoddServiceInfo()
                    .GetProductName(deviceDetailsFromPV.VendorId, deviceDetailsFromPV.DeviceId,
                        deviceDetailsFromPV.ProductId, cmnLocalization.pvrResource.Culture.Name);

                List<DeviceParameterEditEntryDto> ioddParameters;

                // The device id is a decimal string, so int.Parse turns it back into a number. The
                // result chooses between template parameters and generic configuration parameters.
                if (Util.DoesSupportTemplateArchitecture(int.Parse(deviceDetailsFromPV.DeviceId)))
                {
                  var applicationParameters = IoddServiceFactory.GetInstance().GetIoddServiceParameters()
                      .GetParameterEditEntriesByDeviceAndParameters(deviceDetailsFromPV.VendorId,
                      deviceDetailsFromPV.DeviceId,
                      deviceDetailsFromPV.ProductId, cmnLocalization.pvrResource.Culture.Name,
                      _templateParametersProvider.GetDeviceParametersDtos(), true);
                                    
                    // Overwrites the IODD entries with edited values taken from the template
                    // device description.
                    ioddParameters = GetParameterExchangeDtosForJSOnBuilder(applicationParameters);
                }
                else
                {
                                    
                   var applicationParameters = IoddServiceFactory.GetInstance().GetIoddServiceParameters()
                       .GetParameterEditEntriesByDeviceAndParameters(deviceDetailsFromPV.VendorId,
                       deviceDetailsFromPV.DeviceId,
                       deviceDetailsFromPV.ProductId, cmnLocalization.pvrResource.Culture.Name,
                       _genericParametersProvider.GetDeviceParametersDtos(), true);
                   // Overwrites the IODD entries with edited values taken from the configuration
                   // steps.
                   ioddParameters = GetParameterExchangeDtos(applicationParameters);
                }

                // Stored in a field rather than a local because SaveLRPFile and ShowCompletePopup
                // use its _documentName for the file name and the display name.
                _parameterFileExporter = new ParameterFileExporter(deviceDetailsFromPV, ioddParameters);
                
                var lrpFileData = _parameterFileExporter.createParameterFile();

                SaveLRPFile(lrpFileData);
            }
            catch (Exception ex)
            {
                // A message containing "Missing IODD" gets a text that names both ids. Any other
                // failure gets a generic text. Both cases use ErrorCode 3.
                if (!string.IsNullOrEmpty(ex.Message) && ex.Message.Contains("Missing IODD"))
                {
                    OnLRPFileExportError(
                        new ErrorCodes()
                        {
                            ErroMessage =
                                "IODD file does not exist for device id " + deviceDetailsFromPV.DeviceId +
                                " and vendor id " + deviceDetailsFromPV.VendorId,
                            ErrorCode = 3
                        });
                }
                else
                {
                    OnLRPFileExportError(
                        new ErrorCodes() {ErroMessage = "An error ocurred while exporting the LRP files", ErrorCode = 3});
                }
                
                CrossLogger.Current.Error(ex.Message);
            }
        }

        /// <summary>
        /// Flattens the parameters of every configuration step. For each dirty parameter, it first
        /// writes NewValue into that parameter's own DeviceParameter. Only writable parameters are
        /// then matched to the IODD entry with an equal Parameter, which receives the converted
        /// value. The list passed in is changed in place and returned.
        /// </summary>
        public List<DeviceParameterEditEntryDto> GetParameterExchangeDtos(
            List<DeviceParameterEditEntryDto> updatedDeviceParameters)
        {
            var deviceParametersToExport = new List<CustomDeviceParameterEditEntryDto>();
            foreach (var parameter in ServiceProvider.Resolve<IParameterConfigurationSingleton>().ConfigurationSteps)
            {
                foreach (var configParameter in parameter.Parameters)
                {
                    deviceParametersToExport.Add(configParameter);
                }
            }
            foreach (var parameter in deviceParametersToExport)
            {
                if (parameter.IsDirty)
                {
                    // This write-back happens even for read-only parameters. The read-only check
                    // below only controls whether the value is exported.
                    parameter.DeviceParameterDto.DeviceParameter.Value = parameter.NewValue;

                    if (!parameter.DeviceParameterDto.DeviceParameter.isReadOnly())
                    {
                        var ioddParameter = updatedDeviceParameters.Where(a =>
                            a.DeviceParameter.Parameter.Equals(parameter.DeviceParameterDto.DeviceParameter
                                .Parameter)).FirstOrDefault();

                        ioddParameter.Value = ApplyConversion(parameter.DeviceParameterDto.ConversationRule, parameter.NewValue);
                 
                    }
                }
            }
            return updatedDeviceParameters;
        }

        /// <summary>
        /// Builds a description holding only the two ids, written as decimal strings.
        /// </summary>
        private IoddDeviceInfoDto GetDeviceDetails()
        {
            return new IoddDeviceInfoDto()
            {
                DeviceId = ProcessValueParser.DeviceIDInDecimal.ToString(),
                VendorId = ProcessValueParser.VendorIDInDecimal.ToString()
            };
        }
        
        /// <summary>
        /// Gathers template parameters from three sources: the referenced parameters, the non-label
        /// menu parameters that have no ReferenceParameter, and the simulation menu when
        /// HasSimulationMode is true. For each one whose ReferencedDataModel is dirty, the matching
        /// IODD entry gets the converted NewValue. The list passed in is changed in place and
        /// returned.
        /// </summary>
        public List<DeviceParameterEditEntryDto> GetParameterExchangeDtosForJSOnBuilder(
            List<DeviceParameterEditEntryDto> updatedDeviceParameters)
        {
            var deviceParametersFile =
                new List<ParameterDto>();
            var templateParametersSingleton = ServiceProvider.Resolve<ITemplateParametersProvider>();

            foreach (var parameter in templateParametersSingleton?.GetDeviceDto()?.ReferencedParameters)
            {
                deviceParametersFile.Add(parameter);
            }

            foreach (var page in templateParametersSingleton?.GetDeviceDto()?.ParametersMenuDtos)
            {
                if (page.ParameterDtos != null)
                {
                    foreach (var parameter in page.ParameterDtos)
                    {
                        // Labels are skipped, as are entries with a ReferenceParameter, since
                        // those stand for parameters already added from ReferencedParameters.
                        if (!parameter.IsLabel && string.IsNullOrEmpty(parameter.ReferenceParameter))
                        {
                            deviceParametersFile.Add(parameter);
                        }
                    }
                }
            }

            // The simulation menu is read only when HasSimulationMode is true.
            if (templateParametersSingleton?.GetDeviceDto().HasSimulationMode == true)
            {
                foreach (var parameter in templateParametersSingleton?.GetDeviceDto().SimulationMenu.ParameterDtos)
                {
                    if (!parameter.IsLabel && string.IsNullOrEmpty(parameter.ReferenceParameter))
                    {
                        deviceParametersFile.Add(parameter);
                    }
                }
            }

            foreach (var parameter in deviceParametersFile)
            {
                // Only dirty referenced data models that carry a DeviceParameterDto change the
                // exported value. All other entries keep the value the IODD service returned.
                if (!parameter.IsLabel && parameter.ReferencedDataModel != null &&
                    parameter.ReferencedDataModel.DeviceParameterDto != null &&
                    parameter.ReferencedDataModel.IsDirty)
                {
                    var ioddParameter = updatedDeviceParameters.Where(a =>
                        a.DeviceParameter.Parameter.Equals(parameter.ReferencedDataModel.DeviceParameterDto
                            .DeviceParameter.Parameter)).FirstOrDefault();

                    ioddParameter.Value = ApplyConversion(parameter.ReferencedDataModel.DeviceParameterDto.ConversationRule, parameter.ReferencedDataModel.NewValue);

                }
            }
            return updatedDeviceParameters;
        }

        /// <summary>
        /// Creates the LRP folder if it does not exist, writes the bytes under a unique name, then
        /// starts the popup. Exceptions here are written to the console and then passed on to
        /// ExportLRP, whose catch block raises OnLRPFileExportErrorOccuredHandler.
        /// </summary>
        private void SaveLRPFile(byte[] filedata)
        {
            try
            {
                string LRPPath = App.DirectoryService.LRPFilesPath();

                if (!Directory.Exists(LRPPath))
                {
                    Directory.CreateDirectory(LRPPath);
                }

                string fileName = _parameterFileExporter._documentName + FILESUFFIX;
                var path = System.IO.Path.Combine(LRPPath, fileName);
                // Keeps an existing export from being overwritten, by adding a number to the name
                // when needed.
                string newPath = getNextFileName(path);
                System.IO.File.WriteAllBytes(newPath, filedata);
                ShowCompletePopup(newPath);
            }
            catch (Exception e)
            {
                Console.WriteLine(e);
                throw;
            }
        }

        /// <summary>
        /// Takes the full path. The part after the last slash becomes the stored and displayed file
        /// name, while the full path is kept for sharing and for the size lookup.
        /// </summary>
        private async void ShowCompletePopup(string filename)
        {
            string _shareFilePath = filename;
            filename = filename.Substring(filename.LastIndexOf("/")).TrimStart('/');

            
            var lengthOfTheFile = _shareFilePath.GetSizeOfTheFile();
            var file = new FileDetails
            {
               CreatedDate = DateTime.Now,
               DataSizeInBytes = lengthOfTheFile,
               IsSelected = false,
               Name = filename,
               DisplayPlugName = _parameterFileExporter._documentName
            };
            
            // The file is recorded in the local list before the user answers, so it shows up there
            // whether they choose share or skip.
            App.Database.AddFileData(file);
            
            // The positive button shares the file and the negative button skips sharing.
            var dialog = new zennetraDialogObject
            {
                Title = cmnLocalization.pvrResource.TxtLRPSuccess,
                Caption = PrefixText + filename + "\"" + cmnLocalization.pvrResource.TxtLRPPath + PathFix,
                PosButtonText = cmnLocalization.pvrResource.DlgShare,
                NegButtonText = cmnLocalization.pvrResource.DlgSkip,
                IsCancelAvailable = true
            };

            await PopupNavigation.Instance.PushAsync(new zennetraPopupPage(dialog), true);
            // Waits until the user picks a button in the popup, after which PosResult holds the
            // choice.
            await dialog.WaitForUserInput();
            if (dialog.PosResult) 
            {

                // Share.RequestAsync is started on the main thread.
                Device.BeginInvokeOnMainThread(async () =>
                {
                    await Share.RequestAsync(new ShareFileRequest
                    {
                        Title = @cmnLocalization.pvrResource.TxtShareParametrizationFileMessage,
                        File = new ShareFile(_shareFilePath)
                    });
                });
            }
        }

        /// <summary>
        /// Adds a counter before the extension until the name is free. Example: if "a.lrp" exists
        /// it tries "a(1).lrp", and if that also exists it replaces "(1).lrp" to get "a(2).lrp". A
        /// path that does not exist is returned unchanged.
        /// </summary>
        private string getNextFileName(string fileName)
        {
            var extension = System.IO.Path.GetExtension(fileName);

            var i = 0;
            while (File.Exists(fileName))
            {
                if (i == 0)
                    fileName = fileName.Replace(extension, "(" + (++i) + ")" + extension);
                else
                    fileName = fileName.Replace("(" + i + ")" + extension, "(" + (++i) + ")" + extension);

            }
            return fileName;
        }

        /// <summary>
        /// When a gradient is present, returns value × Gradient + Offset, formatted with the
        /// resource culture. Otherwise it returns the value unchanged. Example: value "10",
        /// gradient 0.5, offset 2 gives 7.
        /// </summary>
        private string ApplyConversion(DeviceParameterConversationRuleDto conversionRule, string value)
        {
            //newValue= (newValue * Gradient ) + Offset
            if (conversionRule != null && conversionRule.Gradient.HasValue)
            {
                // double.Parse uses the current culture, and the nullable arithmetic is unwrapped
                // with .Value.
                var newValue = ((double.Parse(value) * conversionRule.Gradient) + conversionRule.Offset).Value;
                return newValue.ToString(cmnLocalization.pvrResource.Culture);
            }

            return value;
        }

    }
}
