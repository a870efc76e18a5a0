using SynoLio;
using SynoLio.Model;

namespace SynoLio.Attributes
{
   // Literal reference to a string value by its index number
   // might be depricable in favor of input value but retaining for overlaping utlization
    public class VE_LiteralValue 
    {
        // replaced by property ValueINdex to reference in the list of strings rather than replicate strings. future change
        // issue #82 github eliminated the entire concept of client-side User Defined Report columns, not the same as eliminating ModelLocalStrings, but stores and most of the associated suem supporting methods 
        public int ValueIndex;
        private RuntimeModel MyRuntimeModel; // issue #82 github

        // properties are confusing, but they wrap the (currently) deprecated pair UserDefinedReportColumn containing duplicate copies of string values 
        public string CurrentValue
        {
            get 
            {
                return MyRuntimeModel.MyStringManager.UserVisibleText[ValueIndex];
            }

            set 
            {
                ValueIndex = MyRuntimeModel.MyStringManager.GetStringIndex(value);
            }

        }
        public string AttributeValue
        {
            get
            {
                return MyRuntimeModel.MyStringManager.UserVisibleText[ValueIndex];
            }
            set
            {
                ValueIndex =  MyRuntimeModel.MyStringManager.GetStringIndex(value);
            }
            
        }

                // forces usage of m_refreshedString value index, rather than add conflating current string with value index lookup to be sifted during initializtion
        public VE_LiteralValue(RuntimeModel myRuntimeModel, string literalstring)
        {
            this.MyRuntimeModel  = myRuntimeModel;
            // The literal is resolved once at construction.
            ValueIndex = myRuntimeModel.MyStringManager.GetStringIndex(literalstring);
        }
       
    }
}
