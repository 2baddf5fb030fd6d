/*
 * Numbers the single-sign-on providers from 1, leaving 0 unused.
 */
namespace DorreZo.Models.RequestData
{
    public enum SSOType
    {
        Office365 = 1,

        Google = 2,

        AzureB2C = 3
    }
}
