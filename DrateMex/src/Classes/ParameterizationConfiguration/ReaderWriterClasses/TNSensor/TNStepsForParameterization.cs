/*
 * The TN sensor's configuration steps in the order TNParameterValuesReaderAndWriter creates them
 * (no simulation step).
 */
namespace DrateMex.Classes.ParameterizationConfiguration.ReaderWriterClasses.TNSensor
{
    public enum TNStepsForParameterization
    {
        Identification = 0,
        OutputConfiguration = 1,
        Setup = 2,
        Diagnosis = 3
    }
}
