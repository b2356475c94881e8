/*
 * Checks that a StatusBar built with the append flag adds its text under the text already shown
 * and takes the new status, while one without the flag replaces the text.
 */
using Common.Helpers;
using ModulesLibrary.utils;
using Xunit;

namespace Common.Tests
{
    public class StatusBarTests
    {
        [Fact]
        public void AppendAddsToShownTextUntilReset()
        {
            var statusBar = new StatusBar(Status.Info, "Текущий проект");
            // The shown text is shared between instances, so the second bar sees the first one's
            // message.
            statusBar = new StatusBar(Status.Error, "Ошибка экспорта", true);
            Assert.Equal("Текущий проект\nОшибка экспорта", statusBar.Message);
            Assert.Equal(Status.Error, statusBar.Status);

            Assert.Equal("Готово", new StatusBar(Status.Ok, "Готово").Message);

            // Reset clears the shared text, so the next append shows only its own message instead
            // of following "Готово".
            statusBar.Reset();
            Assert.Equal("Экспорт завершен", new StatusBar(Status.Complete, "Экспорт завершен", true).Message);
        }
    }
}
