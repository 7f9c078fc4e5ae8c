/*
 * Outcome codes; the data service answers Error whenever its work throws.
 */
namespace JALNOREL.Common.Result
{
    public enum ResultCode
    {
        Success,
        Error
    }
}
