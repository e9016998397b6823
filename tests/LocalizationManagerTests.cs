/*
 * Checks LocalizationManager's static language switching and lookup. Switching to a new language
 * should write its name to language.txt, raise AppLanguageChanged once and change what Get
 * returns. Setting the language already in effect should do neither. Get should fill placeholders
 * and return unknown keys unchanged.
 */
using System;
using System.IO;
using Xunit;

namespace UniLauncher.Tests
{
    public class LocalizationManagerTests
    {
        private static readonly string LanguageFile = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "UniLauncher", "language.txt");

        [Fact]
        public void SwitchingLanguageSavesItRaisesTheEventOnceAndTranslates()
        {
            // The language is static and carries over between tests, so the test picks whichever
            // one is not current to make the assignment a real change.
            AppLanguage other = LocalizationManager.CurrentAppLanguage == AppLanguage.Turkish
                ? AppLanguage.English : AppLanguage.Turkish;
            int raised = 0;
            Action handler = () => raised++;
            LocalizationManager.AppLanguageChanged += handler;
            try
            {
                LocalizationManager.CurrentAppLanguage = other;

                Assert.Equal(other.ToString(), File.ReadAllText(LanguageFile));
                Assert.Equal(1, raised);
                Assert.Equal(other == AppLanguage.English ? "Retry" : "Yeniden Dene", LocalizationManager.Get("Retry"));

                // The language already in effect: no write, no event.
                File.Delete(LanguageFile);
                LocalizationManager.CurrentAppLanguage = other;
                Assert.False(File.Exists(LanguageFile));
                Assert.Equal(1, raised);
            }
            finally
            {
                LocalizationManager.AppLanguageChanged -= handler;
            }
        }

        [Fact]
        public void GetFormatsPlaceholdersAndReturnsUnknownKeysAsThemselves()
        {
            // English is set explicitly because an earlier test may have left Turkish in effect.
            LocalizationManager.CurrentAppLanguage = AppLanguage.English;

            Assert.Equal("Current: 3 | Latest: 4", LocalizationManager.Get("VersionInfo", 3, 4));
            Assert.Equal("NoSuchKey", LocalizationManager.Get("NoSuchKey"));
        }
    }
}
