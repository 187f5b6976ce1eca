namespace JalteTia.Application;

/// <summary>
/// Text used by FinalizeAdvanceCollectionHandler (messages, audit names and SDC request values).
/// </summary>
internal static class user_messages
{
    internal const string advancecollection_created = "AdvanceCollectionCreated";
    internal const string collecting_amount_is_greater_than_advance_amount = "The collecting amount is greater than the advance amount.";
    internal const string comma = ", ";
    internal const string fs = "FS";
    internal const string nor = "NOR";
    internal const string normal = "normal";
    internal const string payment = "Payment";
    internal const string payment_total_does_not_match_collecting_amount = "The payment total does not match the collecting amount.";
    internal const string received_payment_for_this_advance_is_already_finalized_cannot_collect_again = "The received payment for this advance is already finalized; it cannot be collected again.";
    internal const string virtual_ = "Virtual";
}
