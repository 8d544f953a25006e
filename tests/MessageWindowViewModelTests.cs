/*
 * Checks that ShowDialogMessage makes the message window visible and enabled with the given text
 * and caption. It also checks that OkCommand runs the given action once per Execute and never
 * before.
 */
using ScanUtilityLauncher.ViewModels;
using ScanUtilityLauncher.ViewModels.Commons;
using Xunit;

namespace ScanUtilityLauncher.Tests
{
    public class MessageWindowViewModelTests
    {
        [Fact]
        public void ShowDialogMessageShowsTheTextAndOkRunsTheAction()
        {
            var viewModel = new MessageWindowViewModel();
            Assert.False(viewModel.IsVisible);

            var clicked = 0;
            viewModel.ShowDialogMessage("Message text", EnumMessageType.Error, "OK caption", () => clicked++);

            Assert.True(viewModel.IsVisible);
            Assert.True(viewModel.IsEnabled);
            Assert.Equal("Message text", viewModel.Message);
            Assert.Equal("OK caption", viewModel.ButtonText);
            // Showing the message must not run the action.
            Assert.Equal(0, clicked);
            viewModel.OkCommand.Execute(null);
            Assert.Equal(1, clicked);
        }
    }
}
