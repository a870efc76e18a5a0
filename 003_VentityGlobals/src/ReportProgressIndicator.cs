/*
 * Mutable progress counters for a report run, kept at three levels: entity types, all entities,
 * and entities of the current type. Each percent property returns a fraction between 0 and 1, not
 * a number out of 100, so 3 of 4 gives 0.75.
 */
namespace VentityGlobals
{
    public class ReportProgressIndicator
    {
        public bool Completed; 
        public string CurrentEntityType;
        public int TotalEntityTypes;
        public int EntityTypesProcessed;

        public int TotalEntites;
        public int EntitesProcessed;

        public int TotalEntitesForType;
        public int EntitesForTypeProcessed;


        public double EntityTypesPercentProcessed
        {
            get
            {
                // A zero total returns 0 instead of dividing by zero; the other two percent
                // properties follow the same rule.
                return TotalEntityTypes == 0 ? 0 : (double)this.EntityTypesProcessed / this.TotalEntityTypes;
            }
        }

        public double EntitiesPercentProcessed
        {
            get
            {
                return TotalEntites == 0 ? 0 : (double)this.EntitesProcessed / this.TotalEntites;
            }
        }

        public double EntitiesForTypePercentProcessed
        {
            get
            {
                return TotalEntitesForType == 0 ? 0 : (double)this.EntitesForTypeProcessed / this.TotalEntitesForType;
            }
        }

    }
}
