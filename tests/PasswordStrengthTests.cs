using RendaDex.Media.Validate;
using Xunit;

namespace RendaDex.Media.Tests
{
    public class PasswordStrengthTests
    {
        [Theory]
        [InlineData("Abc123!x", true)]      // four kinds
        [InlineData("abc123.x", true)]      // digits, lower case and a special character
        [InlineData("Ab1!x", false)]        // shorter than 8
        [InlineData("abcdefgh12", false)]   // only two kinds
        [InlineData("Abc123 xy", false)]    // a space is no allowed character
        [InlineData("Abc123~xy", false)]    // ~ is printable but not one of !@#$%^&*.
        [InlineData("Abc123中文xy", false)]  // not ASCII
        public void PasswordStrength_FollowsTheRules(string password, bool accepted)
        {
            UserPasswordVerification.CheckPassword result = UserPasswordVerification.PasswordStrength(password);
            Assert.Equal(accepted, result.RSL);
            Assert.False(string.IsNullOrEmpty(result.MSG));
        }
    }
}
