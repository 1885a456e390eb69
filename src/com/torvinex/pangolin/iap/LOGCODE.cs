namespace com.torvinex.pangolin.iap
{
    /// <summary>
    /// Codes that the in-app purchase flow logs with its errors and warnings, so each failure
    /// point can be told apart in the logs.
    /// </summary>
    public enum LOGCODE
    {
        IAP_CONSUMEALL_INVENTORYFAILED,
        IAP_STARTPURCHASE_NULLRESPONSE,
        IAP_STARTPURCHASE_RESULT_INCORRECT,
        IAP_STARTPURCHASE_SKUDETAILSNOTFOUND,
        IAP_UNEXPECTED_PURCHASE_SUCCEEDED_EVENT,
        IAP_PURCHASE_ISNULL,
        IAP_CONSUME_COMMAND_FAILED,
        IAP_RUNCOMMAND_CMDCALLSTATUS_NULL,
        IAP_RESTOREFAILED,
        CONSUMEPURCHASE_GETPRICE_RETURNEDNULL,
        CONSUMEPURCHASE_USDRETURNEDNULL
    }
}
