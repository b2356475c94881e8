/*
 * Checks that the catalogue's per-project user data survives a save and a reload through each
 * helper's static Current instance. The favourites test fills Current, saves, loads, and expects a
 * new Current object with the same values, down to a nested item's date and fittings list. It then
 * deletes the data file and loads again, and the same loaded object must come back reset rather
 * than replaced. The tree test does the same for the expanded-tree list, checking nesting and each
 * node's expansion flag.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Common.WPF;
using DRALAZA.Misc;
using DRALAZA.Models;
using ModulesLibrary.Names;
using Xunit;

namespace DRALAZA.Tests
{
    /// <summary>
    /// The per-project files of the catalogue (SETTINGS/ugo_user_data.xml, SETTINGS/ExpandedTree.xml) in the
    /// test project.
    /// </summary>
    public class UserDataTests
    {
        static UserDataTests()
        {
            // Runs once, before the first test of this class calls any Save or Load.
            TestProject.Ensure();
        }

        [Fact]
        public void FavouritesAndLastInsertedRoundTrip()
        {
            var saved = FavoriteAndLastInserted.Current;
            saved.FavoriteEquipmentArticles = new List<string> { "A-1" };
            saved.LastEquipment = new List<SerializableItem>
            {
                new SerializableItem { Article = "A-2", MountingHeight = "2.5", InsertTime = new DateTime(2024, 1, 2), FittingsComboBox = new ObservableCollectionAdv<string> { "R1" } }
            };
            saved.LastInsertedItemArticle = "A-2";
            saved.LastCategory = "Оповещение";
            FavoriteAndLastInserted.Save();
            // Load must swap in a new Current, which the NotSame check confirms; saved still
            // refers to the old instance.
            FavoriteAndLastInserted.Load();

            var loaded = FavoriteAndLastInserted.Current;
            Assert.NotSame(saved, loaded);
            Assert.Equal(new[] { "A-1" }, loaded.FavoriteEquipmentArticles);
            Assert.Equal("A-2", loaded.LastEquipment[0].Article);
            Assert.Equal("2.5", loaded.LastEquipment[0].MountingHeight);
            Assert.Equal(new DateTime(2024, 1, 2), loaded.LastEquipment[0].InsertTime);
            Assert.Equal(new[] { "R1" }, loaded.LastEquipment[0].FittingsComboBox);
            Assert.Equal("A-2", loaded.LastInsertedItemArticle);
            Assert.Equal("Оповещение", loaded.LastCategory);

            // Without the file everything is reset on the current instance.
            File.Delete(Path.Combine(GlobalNames.ProjectSettingsPath, "ugo_user_data.xml"));
            // With no file, Load clears the instance it already holds. The asserts tell "" apart
            // from null, so changing either default breaks this test.
            FavoriteAndLastInserted.Load();
            Assert.Empty(loaded.FavoriteEquipmentArticles);
            Assert.Empty(loaded.LastEquipment);
            Assert.Equal("", loaded.LastInsertedItemArticle);
            Assert.Null(loaded.LastCategory);
        }

        [Fact]
        public void TreeStateRoundTrip()
        {
            var child = new EquipTreeXmlItem { Name = "Извещатели", IdCat = new List<string> { "3" }, IsExpanded = true };
            var top = new EquipTreeXmlItem { Name = "Оборудование", IdCat = new List<string> { "3", "35" }, Items = new ObservableCollectionAdv<EquipTreeXmlItem> { child } };
            ExpandedTreeHelper.Current.TreeList = new List<EquipTreeXmlItem> { top };
            ExpandedTreeHelper.Save();
            ExpandedTreeHelper.Load();

            var loaded = Assert.Single(ExpandedTreeHelper.Current.TreeList);
            Assert.Equal("Оборудование", loaded.Name);
            // The top node was never marked expanded, so it reloads as false, while the child's
            // true survives one level down. IdCat also keeps its order, "3" then "35".
            Assert.False(loaded.IsExpanded);
            Assert.Equal(new[] { "3", "35" }, loaded.IdCat);
            Assert.True(Assert.Single(loaded.Items).IsExpanded);
        }
    }
}
