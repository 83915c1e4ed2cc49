/*
 * Carries one error from parameter reading, writing or export to the screens: a code from the
 * constants above, a message, failed command ids and a block-parameterization flag.
 */
using System.Collections.Generic;

namespace DrateMex.Classes.ParameterizationConfiguration
{
    public class ErrorCodes
    {
        public const int NO_COMMANDS_TO_WRITE = 1;
        public const int ERROR_OCCURRED_WHILE_PARSING_IODD = 2;
        public const int LRP_FILE_EXPORT_ERROR = 3;

        public int ErrorCode { get; set; }
        public string ErroMessage { get; set; }

        public List<string> FailedCommandIds { get; set; }

        public bool IsBlockParameterizationError { get; set; }

    }
}
