/*
 * Checks that ProgramLogin given a string instead of an object[] throws a COMException whose
 * message is exactly that of the failed cast.
 */
using System;
using System.Runtime.InteropServices;
using Xunit;

namespace KNmPareiBD.Tests
{
    public class ReglasTests
    {
        [Fact]
        public void ProgramLoginWithoutArrayThrowsOnlyTheCastMessage()
        {
            string castMessage = Assert.Throws<InvalidCastException>(() => (object[])(object)"demo").Message;
            object dataOut;
            string error;

            var e = Assert.Throws<COMException>(() => new KNmParei().ProgramLogin("demo", out dataOut, out error));

            Assert.Equal(castMessage, e.Message);
        }
    }
}
