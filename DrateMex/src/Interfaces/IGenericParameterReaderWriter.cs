/*
 * Callback contract that a parameter reader or writer reports to. It receives a start notice for
 * reading or writing, progress as an int and an error code, and a finished read carries the
 * exchanged parameter DTOs. IUICallBack instead hands a page process parameter models tagged by
 * isFor.
 */
using Zalrovia.Linerecorder.IoddParserLibrary.DataEntriesSensor;
using System.Collections.Generic;
using DrateMex.Models;

namespace DrateMex.Interfaces
{
    public interface IGenericParameterReaderWriter
    {
        void StartedReadingParameterValues();

        void StartedWritingParameterValues();

        void FinishedReadingParameterValues(List<DeviceParameterExchangeDto> deviceParameterExchangeDtos);

        void FinsihedWritingParameterValues();

        void OnProgressUpdated(int progress);

        void OnErrorOcurred(DrateMex.Classes.ParameterizationConfiguration.ErrorCodes error);
    }
}

namespace DrateMex.POC_Area.PageModels
{
    public interface IUICallBack
    {

        void FinishedReadingParameters(string isFor, System.Collections.Generic.List<CockpitProcessValuePage.ProcessParameterModel> processParameterModels);
    }
}
