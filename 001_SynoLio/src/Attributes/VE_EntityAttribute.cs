/*
 * Stores a named entity attribute as an index into the runtime model's string table. The index is
 * resolved lazily from an optional initializer, and each resolution or change is recorded in a
 * per-attribute ValueLog stamped with the current time slice. CurrentValue, AttributeValue and
 * InitializeCurrentValue share one retry counter for the initializer. Writes go through
 * SetCurrentValue, which takes the owner out of its sub-collections before the index changes and
 * puts it back afterwards. During the initial load it also invokes the optional VE_AttributeBase
 * callback. Subclasses override ResetReference and BaseTypeName to cache and name a referenced
 * entity.
 */
using System;
using System.Collections.Generic;
using SynoLio;
using SynoLio.Model;
using SynoLio.Entity;
using SynoLio.Context;
using SynoLio.Collections;
using MathNet.Numerics.Distributions;


namespace SynoLio.Attributes
{
    public class VE_AttributeBase
    {
        /// <summary>
        /// Optional callback; null is allowed, and PerformReferenceReset then does nothing. Its
        /// bool result is ignored.
        /// </summary>
        public Func<bool> ResetReferencesGenCode;
        public VE_AttributeBase(Func<bool> resetFunction)
        {
            this.ResetReferencesGenCode = resetFunction;
        }


        public void PerformReferenceReset()
        {
            if (ResetReferencesGenCode != null)
                this.ResetReferencesGenCode();
        }
    }

    // was in part done for rapid access to particular variables in enetties and this can be eliminated at some point
    //  and also makes Broodcast.* message sending easier
    public class VE_EntityAttribute : VE_AttributeBase, IComparable<VE_EntityAttribute>
    {
        public SynoLio.Entity.VE_EntityTypeBase Owner { get; private set; }

        public StringManager MyStringManager;

        #region constructors
        /// <summary>
        /// Ownerless constructor: Owner, MyRuntimeModel, MyStringManager and MyValueLog stay null
        /// here, and the value accessors and SetCurrentValue dereference them.
        /// </summary>
        public VE_EntityAttribute(int attributreindex, string attributename) : base(null)
        {
            this.AttributeIndex = attributreindex;
            this.Name = attributename;
        }
        public VE_EntityAttribute(int attributeindex, string attributename, Func<bool> resetreferencefunction) : base(resetreferencefunction)
        {
            this.AttributeIndex = attributeindex;
            this.Name = attributename;
        }

        #region wrapper constructors
        // might be able to skip the owner argument as MyRuntimeModel replaces it in most if not all cases
        public VE_EntityAttribute(SynoLio.Entity.VE_EntityTypeBase owner, int attributeIndex, string attributename, Func<string> initialvalue) : base(null)
        {
            this.Owner = owner;
            this.MyRuntimeModel = owner.MyRuntimeModel;
            MyStringManager = MyRuntimeModel.MyStringManager;
            this.AttributeIndex = attributeIndex;
            this.Name = attributename;
            this.InitialValue = initialvalue;

            // A negative index leaves MyValueLog null. Otherwise the new log is stored both here
            // and in the owner's AttributeValueLogs slot at that index, replacing any log already
            // there.
            if (attributeIndex >= 0)
            {
                MyValueLog = owner.AttributeValueLogs[attributeIndex] = new ValueLog(this);
            }
        }
        public VE_EntityAttribute(SynoLio.Entity.VE_EntityTypeBase owner, int attributeIndex, string attributename, Func<string> initialvalue, Func<bool> resetreferencefunction) : base(resetreferencefunction)
        {
            this.Owner = owner;
            this.MyRuntimeModel = owner.MyRuntimeModel;
            MyStringManager = MyRuntimeModel.MyStringManager;
            this.AttributeIndex = attributeIndex;
            this.Name = attributename;
            this.InitialValue = initialvalue;

            if (attributeIndex >= 0)
            {
                MyValueLog = owner.AttributeValueLogs[attributeIndex] = new ValueLog(this);
            }
        }
           
      
        #endregion
        #endregion

        #region basetypename  (overridden by constrained attribute)

        /// <summary>
        /// Empty for an unconstrained attribute; the constrained subclass returns its entity type
        /// name.
        /// </summary>
        public virtual string BaseTypeName()
        {
            return "";
        }
        #endregion

            #region Imported

        #region values


        public ValueLog MyValueLog { get; set; }
        /// <summary>
        /// Counts initializer attempts across all three lazy-read paths. Once it exceeds 10,
        /// hasbeeninitialized is forced true and the initializer is no longer called.
        /// </summary>
        int initialcounter = 0;
        bool hasbeeninitialized;


        // access for issue 50  initial value shold execute only once
        public Func<string> InitialValue { get; set; }


        public int AttributeIndex { get; set; }
        public string Name { get; set; }
        public RuntimeModel MyRuntimeModel { get; set; }


        /// <summary>
        /// Index into MyStringManager.UserVisibleText. -1 means never read or set, 0 is what an
        /// empty value maps to, and anything below 1 makes a read retry initialization.
        /// </summary>
        public int ValueIndex = -1;
        

        public virtual string CurrentValue
        {
            get {
            // Trace: the first eleven unresolved reads take the counter from 0 to 11, each calling
            // InitialValue. On the twelfth read 11 > 10 sets the flag, so the initializer runs at
            // most eleven times across these paths.
            if (ValueIndex < 1)
            {

                    if(initialcounter > 10) 
                    {
                        hasbeeninitialized = true;
                    }


                    // Falls back to 0 so the lookup below reads index 0 instead of -1 when there
                    // is no initializer, or when it returns null or empty.
                    ValueIndex = 0;

                        if (!hasbeeninitialized) {
                            initialcounter++;
                            if (InitialValue != null)
                            {
                                try
                                {
                                    // An exception from the initializer flags the owner, as in
                                    // InitializeCurrentValue.
                                    var value = InitialValue.Invoke();

                                    if (!string.IsNullOrEmpty(value))
                                    {
                                        ValueIndex = MyStringManager.GetStringIndex(value);
                                    }
                                }
                                catch (Exception ex)
                                {
                                    this.Owner.AttributeInitializationException = true;
                                }
                            }
                        
                        }
                    // Logs the resolved index even when it stayed 0, so the log records the value
                    // seen at this time slice.
                    MyValueLog.Update(ValueIndex, MyRuntimeModel.RTModel_CurrentTimeSlice);
             }
      
            return MyStringManager.UserVisibleText[ValueIndex];

            }
            set {
                // Null or empty maps to index 0; any other text is converted to its index by
                // GetStringIndex and passed to SetCurrentValue.
                if (String.IsNullOrEmpty(value)) { SetCurrentValue(0); }
                else {SetCurrentValue(   MyStringManager.GetStringIndex(value));}
            }
        }

        public virtual void InitializeCurrentValue()
        {
            // Same resolution as the CurrentValue getter, except that a successful initializer
            // call sets hasbeeninitialized at once. The initializer then runs only once, even when
            // it returns an empty string.
            if (ValueIndex < 1)
            {

                if (initialcounter > 10)
                {
                    hasbeeninitialized = true;
                }


                ValueIndex = 0;

                if (!hasbeeninitialized)
                {
                    initialcounter++;
                    if (InitialValue != null)
                    {
                        string value;

                        try
                        {
                            value = InitialValue.Invoke();
                            hasbeeninitialized = true;
                        }
                        catch (Exception ex)
                        {
                            value = string.Empty;
                            this.Owner.AttributeInitializationException = true;
                        }

                        if (!string.IsNullOrEmpty(value))
                        {
                            ValueIndex = MyStringManager.GetStringIndex(value);
                        }
                    }

                }

                MyValueLog.Update(ValueIndex, MyRuntimeModel.RTModel_CurrentTimeSlice);
            }
 
        }

        public string CheckEntity
        {
            get
            {
                // Null while the value is unresolved or empty. Reading AttributeValue afterwards
                // does not rerun initialization, because the index is already 1 or more.
                if (ValueIndex < 1) 
                { return null; }
                return AttributeValue;

            }
        }

        /// <summary>
        /// Lower-case alias that forwards to AttributeValue, including its lazy initialization.
        /// </summary>
        public virtual string attributevalue
        {
            get
            {
                return AttributeValue;
            }
        }


        public virtual string AttributeValue
        {
            get
            {
                // Same lazy path as CurrentValue, except that an exception from InitialValue is
                // not caught here and reaches the caller.
                if (ValueIndex < 1)
                {
                    if (initialcounter > 10)
                    {
                        hasbeeninitialized = true;
                    }


                    ValueIndex = 0;

                    if (!hasbeeninitialized)
                    {
                        initialcounter++;
                        if (InitialValue != null)
                        {
                            var value = InitialValue.Invoke();

                            if (!string.IsNullOrEmpty(value))
                            {
                                ValueIndex = MyStringManager.GetStringIndex(value);
                            }
                        }

                    }
                    MyValueLog.Update(ValueIndex, MyRuntimeModel.RTModel_CurrentTimeSlice);
                }

                return MyStringManager.UserVisibleText[ValueIndex];

            }
            set
            {
                if (String.IsNullOrEmpty(value)) { SetCurrentValue(0); }
                else { SetCurrentValue(MyStringManager.GetStringIndex(value)); }
            }
        }

        #endregion

        #region Resetting References

        /// <summary>
        /// No-op here; the constrained subclass clears its cached entity. SetCurrentValue calls it
        /// after every change.
        /// </summary>
        public virtual void ResetReference()
        {
        }


        /// <summary>
        /// Orders by Name, ordinal and case-insensitive, so "Age" and "age" compare equal; other
        /// must not be null.
        /// </summary>
        public int CompareTo(VE_EntityAttribute other)
        {
            return string.Compare(this.Name, other.Name,StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Requires Owner and MyValueLog. Setting the index it already holds does nothing: no log
        /// entry and no collection updates.
        /// </summary>
        public virtual void SetCurrentValue(int valueindex)
        {
            if (ValueIndex != valueindex)
            {
                // Removal runs while ValueIndex still holds the old index, and AddToSubCollections
                // runs after it holds the new one, so each call sees the matching value. The
                // never-read state -1 skips removal.
                if(Owner.IsActive && ValueIndex>= 0)
                {
                    Owner.RemoveFromSubCollections();
                }


                ValueIndex = valueindex;


                
                MyValueLog.Update(this.ValueIndex, this.MyRuntimeModel.RTModel_CurrentTimeSlice);
                ResetReference();

                if (Owner.IsActive)
                {
                    Owner.AddToSubCollections();
                    // The owner's references and the optional base callback are reset after a
                    // change only during the initial load.
                    if (Owner.MyRuntimeModel.RTModel_InitialLoad)
                    {
                        Owner.ResetReferences();
                        
                        
                        ResetReferencesGenCode?.Invoke(); 
                    }

                }
            }
        }


        



        #endregion

        public bool NoResetRequired()
        {
            return true;
        }

        /// <summary>
        /// Creates ResetsNeeded on first use; duplicates are kept.
        /// </summary>
        public void AddToResetList(SynoLio.Variables.IReferenceReset vref)
        {
            if(ResetsNeeded == null)
            {
                ResetsNeeded = new List<SynoLio.Variables.IReferenceReset>();
            }
            ResetsNeeded.Add(vref);
        }

        public  List<SynoLio.Variables.IReferenceReset> ResetsNeeded;


        /// <summary>
        /// Represented as "AttributeName: AttributeValue, Unconstrained"
        /// </summary>
        /// <returns>A string representaiton of the Attribut.e</returns>
        public override string ToString()
        {
            // Reading CurrentValue here can run the initializer and write a log entry.
            return String.Format("Attribute {0}={1}, unconstrained.", Name, CurrentValue);
        }


        #endregion endImport

    }
}
