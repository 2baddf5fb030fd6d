using DorreZo.Manager;
using Xunit;

namespace DorreZo.Tests
{
    public class LoginManagerTests
    {
        [Fact]
        public void KnownErrorCodesGetTheirMessageAndOthersStayAsGiven()
        {
            // Two error codes share one message; a code with no mapping is returned unchanged.
            Assert.Equal("Login expired. Kindly login again.", LoginManager.GetErrorMessage("TOKEN_EXPIRED"));
            Assert.Equal(LoginManager.GetErrorMessage("USER_NOT_EXIST_IN_OMNI"), LoginManager.GetErrorMessage("LICENSE_NOT_EXIST_IN_OMNI"));
            Assert.Equal("SOMETHING_NEW", LoginManager.GetErrorMessage("SOMETHING_NEW"));
        }
    }
}
