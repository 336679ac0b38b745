/*
 * Checks that LogUser refuses a login when the username or the password is empty. It must return
 * false with the fill-every-field message.
 */
using IxvaVia.Functions;
using Xunit;

namespace IxvaVia.Tests
{
    public class LoginScreenTests
    {
        [Theory]
        [InlineData("", "motdepasse")]
        [InlineData("agent@bureau.example", "")]
        public void LogUserRefusesAnEmptyField(string username, string password)
        {
            bool loggedIn = Fnc_LoginScreen.LogUser(username, password, out string errorMessage);

            Assert.False(loggedIn);
            Assert.Equal("Veuillez remplir tous les champs", errorMessage);
        }
    }
}
