using DrateMex.Classes.ParameterizationConfiguration;

namespace DrateMex.PageModels.MultiAdapter
{
    /// <summary>
    /// The ErrorCodes.ErrorCode values the parameterization screen tells apart.
    /// </summary>
    public enum ParameterizationErrorStatusCode
    {
        EmptyDictionaryError = ErrorCodes.NO_COMMANDS_TO_WRITE,
        ReferenceModelNull = ErrorCodes.ERROR_OCCURRED_WHILE_PARSING_IODD
    }
}
