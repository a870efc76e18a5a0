/*
 * Checks that two bindable list types raise ListChanged. A list built over a dictionary writes
 * value edits through to that dictionary and reports one ItemChanged for each real change. A
 * threaded list reports ItemAdded on Add.
 */
using System.Collections.Generic;
using System.ComponentModel;
using JalsaRio;
using JalsaRio.Bindables;
using Xunit;

namespace VentityTests.JalsaRio
{
    public class BindingListTests
    {
        [Fact]
        public void ListsRaiseTheirChangeEvents()
        {
            var data = new Dictionary<string, int> { { "a", 1 }, { "b", 2 } };
            var dictList = new DictionaryBindingList<string, int>(data);
            var changes = new List<ListChangedEventArgs>();
            dictList.ListChanged += (s, e) => changes.Add(e);

            dictList[1].Value = 5;
            // Setting the same value a second time must raise no second event, and Assert.Single
            // below depends on that.
            dictList[1].Value = 5;

            Assert.Equal(5, data["b"]);
            var change = Assert.Single(changes);
            Assert.Equal(ListChangedType.ItemChanged, change.ListChangedType);
            Assert.Equal(1, change.NewIndex);

            var threaded = new ThreadedBindingList<string>();
            var added = new List<ListChangedType>();
            threaded.ListChanged += (s, e) => added.Add(e.ListChangedType);
            threaded.Add("x");
            Assert.Equal(ListChangedType.ItemAdded, Assert.Single(added));
        }
    }
}
