namespace Zalrovia.Linerecorder.IoddParserLibrary.DataEntries
{
    public enum ParameterValidation
    {
        VALID,
        ERROR_EMPTY,
        ERROR_INVALIDCHOICE,
        ERROR_NONUMBER,
        ERROR_TOOLOW,
        ERROR_TOOHIGH,
        ERROR_TOOLONG,
        ERROR_FORMAT
    }
}
