/*
 * A line chart whose charted items are model tree nodes, with caption text and repopulation.
 */
using System.Collections.Generic;

namespace VentityGlobals.CommonModelStructure
{
    public interface IVLineChart
    {
        IEnumerable<IModelTreeNode> ChartedItems { get; }

        void AddChartedItem(IModelTreeNode item);

        string Text { get; }

        void Repopulate();
    }
}
