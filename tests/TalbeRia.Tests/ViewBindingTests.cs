using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using TalbeRia;
using Xunit;

namespace TalbeRia.Tests
{
    /// <summary>
    /// WPF doesn't run here, so the views are checked the way a binding resolves its path: each
    /// binding must name a public property of the object it binds to.
    /// </summary>
    public class ViewBindingTests
    {
        private static readonly Dictionary<string, Type> ListItemTypes = new Dictionary<string, Type>
        {
            { "lvServers", typeof(BravilioLicenseServer) },
            { "lvInstallProgress", typeof(BravilioLicenseServer) },
            { "lvSelServerLic", typeof(BravilioBucket) }
        };

        [Theory]
        [InlineData("MainWindow.xaml", typeof(ALUtilVM))]
        [InlineData("ServerBrowser.xaml", typeof(VMComputersFound))]
        public void Every_binding_names_a_property_of_its_source(string xamlFile, Type viewModel)
        {
            var dir = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
            while (!File.Exists(Path.Combine(dir.FullName, "src", xamlFile)))
            {
                dir = dir.Parent;
            }
            var view = XDocument.Load(Path.Combine(dir.FullName, "src", xamlFile));
            XNamespace x = "http://schemas.microsoft.com/winfx/2006/xaml";

            var missing = new List<string>();
            foreach (var attribute in view.Descendants().Attributes())
            {
                var path = Regex.Match(attribute.Value, @"^\{Binding (\w+)");
                if (!path.Success)
                {
                    continue;
                }
                // Inside a list's view the items are the source; elsewhere the view model is.
                var list = attribute.Parent.Ancestors().FirstOrDefault(el => el.Name.LocalName == "ListView.View");
                var source = list == null ? viewModel : ListItemTypes[(string)list.Parent.Attribute(x + "Name")];
                if (source.GetProperty(path.Groups[1].Value) == null)
                {
                    missing.Add(source.Name + "." + path.Groups[1].Value);
                }
            }
            Assert.Empty(missing);
        }
    }
}
