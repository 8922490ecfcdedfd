/*
 * Sends the menu's recorder and parental-lock commands to a backend started by
 * DataFolder.StartBackend, and checks the boolean replies. It also checks the failure texts for a
 * provider that does not load, for an unknown command and for a body that does not deserialize.
 * Each failure's DataString is compared with the localized string for the expected id, so these
 * tests rely on the language file that StartBackend loads.
 */
using DVBLink.Common;
using Xunit;

namespace DVBLinkAddin.Tests
{
    /// <summary>
    /// The menu's commands, answered through the provider stand-in.
    /// </summary>
    public class ProviderCommandTests
    {
        private readonly Backend backend_ = DataFolder.StartBackend();

        [Fact]
        public void DefaultRecorderIsSetThenReset()
        {
            // After a set with false, IS_RECORDER reads true, and after a set with true it reads
            // false. The value sent and the state read back are inverse.
            Assert.True(backend_.Answer<bool>(Constants.COMMAND_SET_RECORDER, Utils.XmlSerialize(false)));
            Assert.True(backend_.Answer<bool>(Constants.COMMAND_IS_RECORDER));

            Assert.True(backend_.Answer<bool>(Constants.COMMAND_SET_RECORDER, Utils.XmlSerialize(true)));
            Assert.False(backend_.Answer<bool>(Constants.COMMAND_IS_RECORDER));
        }

        [Fact]
        public void ParentalLockOpensOnlyWithTheLockCode()
        {
            // Setting the lock takes no body.
            Assert.True(backend_.Answer<bool>(Constants.COMMAND_SET_PARENTAL_CONTROL));
            Assert.True(backend_.Answer<bool>(Constants.COMMAND_IS_PARENTAL_CONTROL));

            // A prefix of the lock code fails and so does an extension of it, so the whole code
            // must match. The code is the one Lay writes into the provider's lock_code file.
            Assert.False(backend_.Answer<bool>(Constants.COMMAND_RESET_PARENTAL_CONTROL, Utils.XmlSerialize("471")));
            Assert.False(backend_.Answer<bool>(Constants.COMMAND_RESET_PARENTAL_CONTROL, Utils.XmlSerialize("47111")));
            Assert.True(backend_.Answer<bool>(Constants.COMMAND_IS_PARENTAL_CONTROL));

            Assert.True(backend_.Answer<bool>(Constants.COMMAND_RESET_PARENTAL_CONTROL, Utils.XmlSerialize(DataFolder.LOCK_CODE)));
            Assert.False(backend_.Answer<bool>(Constants.COMMAND_IS_PARENTAL_CONTROL));
        }

        [Fact]
        public void ProviderThatDoesNotLoadFailsItsCommands()
        {
            // install_path points at the provider data folder instead of the output folder, and
            // the reply below shows that the provider does not load from there.
            DataFolder.Lay(install_path: DataFolder.Provider);
            // This test builds its own backend after laying the changed folder. The backend_ field
            // was already started with the usual folder and is not used here.
            Backend backend = new Backend(new Microsoft.MediaCenter.Hosting.AddInHost());
            Assert.Throws<System.PlatformNotSupportedException>(() => backend.Start());

            PipeData reply = backend.Ask(Constants.COMMAND_IS_RECORDER);

            Assert.False(reply.Success);
            Assert.Equal(DataFolder.Text(Localization.IDS_DVBLINK_LIB_LOAD_FAILED_MSG), reply.DataString);
        }

        [Fact]
        public void UnknownCommandIsNotImplemented()
        {
            // The command name is one the backend does not know, so the reply carries the
            // not-implemented text.
            PipeData reply = backend_.Ask("rename_channel");

            Assert.False(reply.Success);
            Assert.Equal(DataFolder.Text(Localization.IDS_DVBLINK_NOT_IMPLEMENTED_MSG), reply.DataString);
        }

        [Fact]
        public void BodyThatDoesNotDeserializeIsInvalid()
        {
            // The body is well-formed XML but not a serialized bool, so it gets the
            // invalid-response text.
            PipeData reply = backend_.Ask(Constants.COMMAND_SET_RECORDER, "<maybe/>");

            Assert.False(reply.Success);
            Assert.Equal(DataFolder.Text(Localization.IDS_DVBLINK_INVALID_RESPONSE_MSG), reply.DataString);
        }
    }
}
