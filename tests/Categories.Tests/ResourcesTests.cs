/*
 * Checks that string resources from two assemblies and an HTML file embedded as a manifest
 * resource can be read back with their expected content.
 */
using Xunit;

namespace Categories.Tests
{
    public class ResourcesTests
    {
        [Fact]
        public void ResourcesAreEmbedded()
        {
            Assert.Equal("м²", telrara.Properties.Resources.muM2);
            Assert.Equal("Добавить помещение", telrara.Properties.Resources.ResourceManager.GetString("AddRoom"));
            Assert.Equal("Помещение", categories.Properties.Resources.Room);
            // The pattern matches only single-digit placeholders such as {0}, so exactly three are
            // required.
            Assert.Equal(3, System.Text.RegularExpressions.Regex.Matches(categories.Properties.Resources.PropertyValueChangedByProgram, @"\{\d\}").Count);
            // The manifest name must match exactly; if it doesn't, the stream is null and the
            // StreamReader below throws.
            using var html = typeof(categories.Properties.Resources).Assembly.GetManifestResourceStream("categories.Controls.Dialogs.Tips.WhatsNew.html");
            Assert.Contains("app://try-room-from-description", new System.IO.StreamReader(html).ReadToEnd());
        }
    }
}
