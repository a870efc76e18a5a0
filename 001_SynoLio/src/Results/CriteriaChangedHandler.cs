/*
 * Handler type receiving the changed visibility criteria and its event arguments.
 */
namespace SynoLio.Results
{
    public delegate void CriteriaChangedHandler(DataVisibilityCriteria sender, VisibilityCriteriaChangedEventArgs args);
}
