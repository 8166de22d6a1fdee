/*
 * Carries a PlayFab failure as an exception: an enum error, the error name, and the message passed
 * to the base Exception. A numeric code from the service is turned into the enum by a fixed table.
 */
using System;
using System.Collections.Generic;

public class PlayFabException : Exception {
    public PlayFabError error;
    public string errorName;

    public PlayFabException(PlayFabError error, string errorName = "", string errorMessage = "") : base(errorMessage)
    {
        this.error = error;
        this.errorName = errorName;
    }

    public PlayFabException(int errorCode, string errorName, string errorMessage = "") : base(errorMessage)
    {
        // Codes missing from the table become UNKNOWN: 1001 maps to ACCOUNT_NOT_FOUND, but 1002
        // gives UNKNOWN.
        this.error = ErrorCodeMapping.ContainsKey(errorCode) ? ErrorCodeMapping[errorCode] : PlayFabError.UNKNOWN;
        this.errorName = errorName;
    }

    public override string ToString()
    {
        // Joins the three parts with hyphens, e.g. an insufficient-funds error prints as
        // INSUFFICIENT_FUNDS, then the name, then the message.
        return error.ToString() + "-" + errorName + "-" + Message;
    }

    private static Dictionary<int, PlayFabError> ErrorCodeMapping = new Dictionary<int, PlayFabError>() {
        {1001, PlayFabError.ACCOUNT_NOT_FOUND },
        {1014, PlayFabError.ACCOUNT_NOT_LINKED },
        {1074, PlayFabError.NOT_AUTHENTICATED },
        {1011, PlayFabError.ACCOUNT_ALREADY_LINKED },
        {1012, PlayFabError.LINKED_ACCOUNT_ALREADY_CLAIMED },
        {1009, PlayFabError.NICKNAME_NOT_AVAILABLE },
        {1234, PlayFabError.PROFANE_DISPLAY_NAME },
        {1059, PlayFabError.INSUFFICIENT_FUNDS }
    };
}
