/*
 * Keeps the filter state that decides which result data are shown: a set of ignored scenario
 * names, plus two nested tables keyed by entity type, then attribute, each holding a set of
 * attribute values, one for ignored values and one for selected values. The ignoring methods
 * remove a value from the select table when they add it to the ignore table, and tracking removes
 * it from the ignore table. Most mutators then raise CriteriaChanged with an event-args subtype
 * that describes the change. Readers treat an absent entity type or attribute as fully visible.
 * The outer tables are concurrent dictionaries, but the inner value sets are plain HashSet
 * instances that are handed out and stored by reference.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;

namespace SynoLio.Results
{
    [Serializable]
    public class DataVisibilityCriteria
    {
        /// <summary>
        /// Raised after changes; ReplaceAttributeSelectList raises nothing, and TrackAttributeValue
        /// raises only when it removes a value from the ignore table.
        /// </summary>
        public event CriteriaChangedHandler CriteriaChanged;

        /// <summary>
        /// Ignore table: entity type, then attribute, then the set of values hidden for that
        /// attribute. An entity type's entry alone makes AllEntitiesSelected return false for it,
        /// even when all its sets are empty.
        /// </summary>
        readonly ConcurrentDictionary<string, ConcurrentDictionary<string, HashSet<string>>> _ignoreDict = new ConcurrentDictionary<string, ConcurrentDictionary<string, HashSet<string>>>();
        /// <summary>
        /// Select table, with the same shape as the ignore table; IgnoreAttributeValue and
        /// IgnoreAttributeValues remove values from here.
        /// </summary>
        readonly ConcurrentDictionary<string, ConcurrentDictionary<string, HashSet<string>>> _selectDict = new ConcurrentDictionary<string, ConcurrentDictionary<string, HashSet<string>>>();
        /// <summary>
        /// Names of hidden scenarios; any name not in the set counts as tracked, so an unknown
        /// scenario is tracked by default.
        /// </summary>
        readonly HashSet<string> _ignoredScenarios = new HashSet<string>();

        private void OnCriteriaChanged(VisibilityCriteriaChangedEventArgs args)
        {
            // Does nothing when no handler is attached.
            CriteriaChanged?.Invoke(this, args);
        }

        public void SetScenarioTracked(String scenarioName, bool tracked)
        {
            // The event is raised even when the set did not change, for example when untracking a
            // name that is already ignored; the flag passed on is the ignored state, the inverse
            // of tracked.
            if(tracked) 
                _ignoredScenarios.Remove(scenarioName);
            else
                _ignoredScenarios.Add(scenarioName);

            OnCriteriaChanged(new Scenario_VisibilityCriteriaChangedEventArgs(scenarioName, !tracked));
        }

        public bool IsScenarioTracked(String scenarioName)
        {
            return !_ignoredScenarios.Contains(scenarioName);
        }

        public bool AllEntitiesSelected(string entityType)
        {
            // True only when the entity type has no ignore entry at all. Entries are created by
            // the ignoring and replacing methods and removed only by ClearCriteria, so emptying
            // every value set still leaves this false.
            return !_ignoreDict.ContainsKey(entityType);
        }

        public bool AttributeValueSelected(string entityType, string attribute, string attributeValue)
        {
            // The entity type must already have an ignore entry, because the dictionary indexer
            // throws KeyNotFoundException otherwise; AreDataTracked gives the same answer without
            // that precondition.
            return !(_ignoreDict[entityType].ContainsKey(attribute) &&
                  _ignoreDict[entityType][attribute].Contains(attributeValue));
        }

        public HashSet<string> AttributeIgnoreList(string entityType, string attribute)
        {
            // Returns the stored set itself, not a copy, so edits made through it change the
            // criteria without raising CriteriaChanged; null means nothing is ignored for that
            // attribute.
            if (_ignoreDict.TryGetValue(entityType, out var dict) && dict.TryGetValue(attribute, out var ignoreList))
                return ignoreList;
            else
                return null;
        }

        /// <summary>
        /// Installs the caller's set as the ignore list for one attribute and tells each scenario
        /// result's model data that the entity type's criteria are changing. It raises
        /// CriteriaChanged only if the list counts as changed.
        /// </summary>
        public void ReplaceAttributeIgnoreList(string entityTypeName, string attributeName, HashSet<string> attributeignorelist, IEnumerable<ScenarioResult> scenarioResults)
        {
            var valueReplaced = false;
            // Creating the entity-type entry always counts as a change, whatever the new set
            // holds.
            if (!_ignoreDict.ContainsKey(entityTypeName))
            {
                _ignoreDict.TryAdd(entityTypeName, new ConcurrentDictionary<string, HashSet<string>>());
                //indicate property changed even though it's frequently a no-op (at least it won't thrash)
                valueReplaced = true;
            }

            // An old list is compared with the new one: old {a,b} and new {b,a} are equal sets, so
            // no change is flagged unless the entry was just created. If the entity type existed
            // but the attribute had no list, valueReplaced stays false and no event follows.
            if (_ignoreDict[entityTypeName].ContainsKey(attributeName))
            {
                _ignoreDict[entityTypeName].TryRemove(attributeName, out var attributeList);
                if (!valueReplaced) //short circuit
                    valueReplaced = (attributeList.Count != attributeignorelist.Count ||
                                     !attributeList.SetEquals(attributeignorelist));
            }
            // Stores the caller's HashSet by reference, so later edits the caller makes to that
            // set act on the criteria directly.
            _ignoreDict[entityTypeName][attributeName] = attributeignorelist;

            // Runs for every result whether or not the list changed, and before the event is
            // raised.
            foreach (var simRunResult in scenarioResults)
            {
                simRunResult.ModelData.SetEntityTypeCriteriaChanging(entityTypeName);
            }

            if(valueReplaced)
                OnCriteriaChanged(new Attribute_VisibilityCriteriaChangedEventArgs(entityTypeName, attributeName));
        }

        /// <summary>
        /// Each level falls back to visible: no entity entry or no attribute entry means tracked;
        /// otherwise the value is tracked when it is not in the ignored set.
        /// </summary>
        public bool AreDataTracked(string entityType, string attribute, string attributeValue)
        {
            if (!_ignoreDict.ContainsKey(entityType))
                return true;
            if (!_ignoreDict[entityType].ContainsKey(attribute))
                return true;
            return !_ignoreDict[entityType][attribute].Contains(attributeValue);
        }
        
        /// <summary>
        /// Clears only the ignore table; the select table and the ignored scenario names are kept.
        /// </summary>
        public void ClearCriteria()
        {
            _ignoreDict.Clear();
            OnCriteriaChanged(new ClearAll_VisibilityCriteriaChangedEventArgs());
        }

        /// <summary>
        /// Creates any missing levels and adds the value, where a value already present leaves the
        /// set unchanged. It then drops the value from the select set, so it is not left in both
        /// tables, and passes false as the event flag.
        /// </summary>
        public void IgnoreAttributeValue(string EntityTypeName, string AttributeName, string NotAcceptedValue)
        {
            if (!_ignoreDict.ContainsKey(EntityTypeName))
            {
                _ignoreDict.TryAdd(EntityTypeName, new ConcurrentDictionary<string, HashSet<string>>());
            }

            if (_ignoreDict[EntityTypeName].ContainsKey(AttributeName))
            {
                _ignoreDict[EntityTypeName][AttributeName].Add(NotAcceptedValue);
            }
            else
            {
                _ignoreDict[EntityTypeName].TryAdd(AttributeName, new HashSet<string>() { NotAcceptedValue });
            }

            //check for violations in adjacent tables
            if (_selectDict.ContainsKey(EntityTypeName) && _selectDict[EntityTypeName].ContainsKey(AttributeName))
            {
                var selectHashSet = _selectDict[EntityTypeName][AttributeName];
                if (selectHashSet.Contains(NotAcceptedValue))
                {
                    selectHashSet.Remove(NotAcceptedValue);
                }
            }

            OnCriteriaChanged(new Attribute_VisibilityCriteriaChangedEventArgs(EntityTypeName, AttributeName, NotAcceptedValue, false));
        }

        public void TrackAttributeValue(string EntityTypeName, string AttributeName, string AcceptedValue)
        {
            // Adds the value to the select table, building the entity and attribute levels as
            // needed.
            if (_selectDict.ContainsKey(EntityTypeName))
            {
                var dict = _selectDict[EntityTypeName];
                if(dict.ContainsKey(AttributeName))
                {
                    dict[AttributeName].Add(AcceptedValue);
                }
                else
                {
                    dict.TryAdd(AttributeName, new HashSet<string>() { AcceptedValue });
                }
            }
            else
            {
                var dict = new ConcurrentDictionary<string, HashSet<string>>();
                dict.TryAdd(AttributeName, new HashSet<string>() { AcceptedValue });
                _selectDict.TryAdd(EntityTypeName, dict);
            }

            // The event is raised only when the value was ignored before; a value that only joins
            // the select table raises nothing.
            if (_ignoreDict.ContainsKey(EntityTypeName) && _ignoreDict[EntityTypeName].ContainsKey(AttributeName))
            {
                if (_ignoreDict[EntityTypeName][AttributeName].Contains(AcceptedValue))
                {
                    _ignoreDict[EntityTypeName][AttributeName].Remove(AcceptedValue);
                    OnCriteriaChanged(new Attribute_VisibilityCriteriaChangedEventArgs(EntityTypeName, AttributeName,
                        AcceptedValue, true));
                }
            }
        }

        /// <summary>
        /// Like IgnoreAttributeValue, this removes the values from the select table, but it passes
        /// true as the event flag. The values are enumerated more than once, including by event
        /// handlers, so pass a materialized collection.
        /// </summary>
        public void IgnoreAttributeValues(string EntityTypeName, string AttributeName, IEnumerable<string> NotAcceptedValues)
        {
            if (!_ignoreDict.ContainsKey(EntityTypeName))
            {
                _ignoreDict.TryAdd(EntityTypeName, new ConcurrentDictionary<string, HashSet<string>>());
            }

            if (!_ignoreDict[EntityTypeName].ContainsKey(AttributeName))
            {
                // The new set is built from the given values, so it is a copy, unlike
                // ReplaceAttributeIgnoreList, which stores the caller's set.
                _ignoreDict[EntityTypeName].TryAdd(AttributeName, new HashSet<string>(NotAcceptedValues));
            }
            else
            {
                _ignoreDict[EntityTypeName][AttributeName].UnionWith(NotAcceptedValues);
            }

            if (_selectDict.ContainsKey(EntityTypeName) && _selectDict[EntityTypeName].ContainsKey(AttributeName))
                _selectDict[EntityTypeName][AttributeName].ExceptWith(NotAcceptedValues);

            OnCriteriaChanged(new Attribute_VisibilityCriteriaChangedEventArgs(EntityTypeName, AttributeName, NotAcceptedValues, true));
        }

        /// <summary>
        /// Flattens the ignore table for one type into (attribute, value) pairs, for example
        /// {Color: {Red, Blue}} gives (Color, Red) and (Color, Blue) in set order. The list is a
        /// snapshot that later edits do not affect.
        /// </summary>
        public IEnumerable<Tuple<string, string>> AllIgnoredValuesForEntityType(string entityTypeName)
        {
            if (!_ignoreDict.ContainsKey(entityTypeName))
                return Enumerable.Empty<Tuple<string, string>>();

            var List = new List<Tuple<string, string>>();
            _ignoreDict.TryGetValue(entityTypeName, out var attributeDict);

            if (attributeDict != null)
            {
                foreach (var kvp in attributeDict)
                {
                    var attribute = kvp.Key;
                    var dataSet = kvp.Value;
                    foreach (var dataVar in dataSet)
                    {
                        List.Add(Tuple.Create(attribute, dataVar));
                    }
                }
            }
            return List;
        }

        /// <summary>
        /// Same flattening over the select table; an unknown type gives an empty sequence.
        /// </summary>
        public IEnumerable<Tuple<string, string>> SelectedValuesForEntityType(string entityTypeName)
        {
            if (!_selectDict.ContainsKey(entityTypeName))
                return Enumerable.Empty<Tuple<string, string>>();

            var List = new List<Tuple<string, string>>();
            _selectDict.TryGetValue(entityTypeName, out var attributeDict);

            if (attributeDict != null)
            {
                foreach (var kvp in attributeDict)
                {
                    var attribute = kvp.Key;
                    var dataSet = kvp.Value;
                    foreach (var dataVar in dataSet)
                    {
                        List.Add(Tuple.Create(attribute, dataVar));
                    }
                }
            }
            return List;
        }

        /// <summary>
        /// Raises no CriteriaChanged and leaves the ignore table alone. A new entity type or
        /// attribute stores the caller's set by reference. An existing set is emptied and refilled
        /// in place, so anyone holding the old set reference sees the new contents.
        /// </summary>
        public void ReplaceAttributeSelectList(string entityTypeName, string attributeName,
            HashSet<string> attributeSelectlist)
        {
            if (!_selectDict.ContainsKey(entityTypeName))
            {
                var dictionary = new ConcurrentDictionary<string, HashSet<string>>();
                dictionary.TryAdd(attributeName, attributeSelectlist);
                _selectDict.TryAdd(entityTypeName, dictionary);
                return;
            }

            if (!_selectDict[entityTypeName].ContainsKey(attributeName))
            {
                _selectDict[entityTypeName].TryAdd(attributeName, attributeSelectlist);
                return;
            }

            //Exchange the select set
            var origSelectSet = _selectDict[entityTypeName][attributeName];
            origSelectSet.Clear();
            origSelectSet.UnionWith(attributeSelectlist);
        }
    }
}
