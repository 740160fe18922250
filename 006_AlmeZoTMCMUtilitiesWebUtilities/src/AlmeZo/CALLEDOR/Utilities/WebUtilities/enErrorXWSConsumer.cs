/*
 * Result codes for consumer operations, numbered from 2000 so they stay apart from the 1000-range
 * account codes.
 */
namespace AlmeZo.CALLEDOR.Utilities.WebUtilities
{
    public enum enErrorXWSConsumer
    {
        ConsumerOperationSuccessful = 2000,
        ConsumerIsNotExist = 2001,
        DeleteConsumerUnknownError = 2002,
        AddConsumerUnsuccessful = 2003,
        EditConsumerUnsuccessful = 2004,
        DuplicateConsumerApplicationName = 2005
    }
}
