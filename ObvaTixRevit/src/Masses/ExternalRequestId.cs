namespace ObvaTix.Revit.Masses {
    /// <summary>
    /// What the external-event handler is asked to do; NONE is the empty mailbox.
    /// </summary>
    internal enum ExternalRequestId {
        NONE = 0,
        CALCULATE,
        BUILD,
        PROCEED_SHELL_CALCULATION
    }
}
