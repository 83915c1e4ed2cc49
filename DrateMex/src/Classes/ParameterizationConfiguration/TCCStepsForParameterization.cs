/*
 * The temperature sensor's configuration steps in the order TCCParameterValuesReaderAndWriter
 * creates them.
 */
namespace DrateMex.Classes.ParameterizationConfiguration
{
    public enum TCCStepsForParameterization
    {
        Identification = 0,
        OutputConfiguration = 1,
        Setup = 2,
        Diagnosis = 3,
        Simulation = 4
    }
}
