/*
 * Maps ordered sets of two to four integer keys to uint identifiers, maps each identifier back to
 * its keys, and converts identifiers to and from text names. A single key is its own identifier.
 * Multi-key identifiers come from one counter that starts at MULTIKEY_START, and UIDName uses that
 * boundary to tell the two kinds apart. Each FindUID overload walks one nested dictionary level
 * per key, adding missing levels under a lock, and records each new identifier's keys in a reverse
 * map. UIDName and GetUID turn identifiers into '|'-joined text and back through the runtime's
 * string manager, and cache what they produce.
 */
namespace SynoLio
{
	using System;
	using System.Collections.Generic;

	/// <summary>
	/// The runtime version of this class is purely an accumulator.
	/// </summary>
	[Serializable]
	public class UIDManager
	{
		/// <summary>
		/// The first multi-key identifier handed out is 1000000000 and the next is 1000000001,
		/// whichever key count they belong to.
		/// </summary>
		public static uint MULTIKEY_START = 1000000000;

		/// <summary>
		/// Each key1 maps to a dictionary from key2 to the identifier. Key1_3 and key1_4 add one
		/// dictionary level for each further key.
		/// </summary>
		private Dictionary<int, Dictionary<int, uint>> Key1_2 = new Dictionary<int, Dictionary<int, uint>>();
		private Dictionary<int, Dictionary<int, Dictionary<int, uint>>> Key1_3 = new Dictionary<int, Dictionary<int, Dictionary<int, uint>>>();
		private Dictionary<int, Dictionary<int, Dictionary<int, Dictionary<int, uint>>>> key1_4 = new Dictionary<int, Dictionary<int, Dictionary<int, Dictionary<int, uint>>>>();

		/// <summary>
		/// These reverse maps are filled in the same locked step that takes an identifier, so each
		/// multi-key identifier has one entry in exactly one of the three maps.
		/// </summary>
		private Dictionary<uint, Tuple<int, int>> ComponentsTuple_2 = new Dictionary<uint, Tuple<int, int>>();
		private Dictionary<uint, Tuple<int, int, int>> ComponentsTuple_3 = new Dictionary<uint, Tuple<int, int, int>>();
		private Dictionary<uint, Tuple<int, int, int, int>> ComponentsTuple_4 = new Dictionary<uint, Tuple<int, int, int, int>>();
		private StringManager MyStringManager;
		/// <summary>
		/// UIDName fills this cache and GetUID fills the one below it. The shown code never removes
		/// entries from either.
		/// </summary>
		private Dictionary<uint, string> UIDNames = new Dictionary<uint, string>();
		private Dictionary<string, uint> UIDFromNames = new Dictionary<string, uint>();
		private uint nextUID;
		/// <summary>
		/// Every new multi-key UID is taken, and its parts recorded, under this one lock.
		/// </summary>
		private readonly object nextUIDLock = new object();

		public UIDManager(RuntimeContext runtimeContext)
		{
			// The counter is per instance, so two managers give the same identifiers to different
			// key sets.
			this.nextUID = MULTIKEY_START;
			this.MyStringManager = runtimeContext.RuntimeStringManager;
		}

		public uint FindUID(int key1)
		{
			// A single key is its own identifier, with no lookup and no record kept.
			return (uint)key1;
		}

		public uint FindUID(uint key1)
		{
			return key1;
		}

		public uint FindUID(int key1, int key2)
		{
			Dictionary<int, uint> dic;
			// The first lookup takes no lock. On a miss the code locks and checks again, so two
			// threads cannot both add the same key1.
			if (!Key1_2.TryGetValue(key1, out dic))
			{
				// A negative key is never stored, so lookups for it always miss, and it is
				// replaced by 0. For example, FindUID(-3, 8) returns the same identifier as
				// FindUID(0, 8).
				if (key1 < 0) return FindUID(0, key2);
				lock (Key1_2)
				{
					if (!Key1_2.TryGetValue(key1, out dic))
					{
						dic = new Dictionary<int, uint>();
						Key1_2.Add(key1, dic);
					}
				}
			}

			uint uid;
			if (!dic.TryGetValue(key2, out uid))
			{
				if (key2 < 0) return FindUID(key1, 0);
				// The counter is shared by the two-, three- and four-key forms, so identifiers
				// stay unique across all of them.
				lock (nextUIDLock)
				{
					if (!dic.TryGetValue(key2, out uid))
					{
						// The counter and the parts maps are shared by every key form, so they
						// are only changed under the common lock.
						uid = this.nextUID++;
						dic.Add(key2, uid);
						this.ComponentsTuple_2.Add(uid, new Tuple<int, int>(key1, key2));
					}
				}
			}
			return uid;
		}

		public uint FindUID(int key1, int key2, int key3)
		{
			Dictionary<int, Dictionary<int, uint>> dic1 = null;
			if (!Key1_3.TryGetValue(key1, out dic1))
			{
				if (key1 < 0) return FindUID(0, key2, key3);
				// Each level locks the dictionary it adds to, so a new level is created only once.
				lock (Key1_3)
				{
					if (!Key1_3.TryGetValue(key1, out dic1))
					{
						dic1 = new Dictionary<int, Dictionary<int, uint>>();
						Key1_3.Add(key1, dic1);
					}
				}
			}

			Dictionary<int, uint> dic2 = null;
			if (!dic1.TryGetValue(key2, out dic2))
			{
				if (key2 < 0) return FindUID(key1, 0, key3);
				lock (dic1)
				{
					if (!dic1.TryGetValue(key2, out dic2))
					{
						dic2 = new Dictionary<int, uint>();
						dic1.Add(key2, dic2);
					}
				}
			}

			uint uid;
			if (!dic2.TryGetValue(key3, out uid))
			{
				if (key3 < 0) return FindUID(key1, key2, 0);
				lock (nextUIDLock)
				{
					if (!dic2.TryGetValue(key3, out uid))
					{
						uid = this.nextUID++;
						dic2.Add(key3, uid);

						this.ComponentsTuple_3.Add(uid, new Tuple<int, int, int>(key1, key2, key3));
					}
				}
			}
			return uid;
		}

		public uint FindUID(int key1, int key2, int key3, int key4)
		{
			Dictionary<int, Dictionary<int, Dictionary<int, uint>>> dic1 = null;
			if (!key1_4.TryGetValue(key1, out dic1))
			{
				if (key1 < 0) return FindUID(0, key2, key3, key4);
				lock (key1_4)
				{
					if (!key1_4.TryGetValue(key1, out dic1))
					{
						dic1 = new Dictionary<int, Dictionary<int, Dictionary<int, uint>>>();
						key1_4.Add(key1, dic1);
					}
				}
			}

			Dictionary<int, Dictionary<int, uint>> dic2 = null;
			if (!dic1.TryGetValue(key2, out dic2))
			{
				if (key2 < 0) return FindUID(key1, 0, key3, key4);
				lock (dic1)
				{
					if (!dic1.TryGetValue(key2, out dic2))
					{
						dic2 = new Dictionary<int, Dictionary<int, uint>>();
						dic1.Add(key2, dic2);
					}
				}
			}

			Dictionary<int, uint> dic3 = null;
			if (!dic2.TryGetValue(key3, out dic3))
			{
				if (key3 < 0) return FindUID(key1, key2, 0, key4);
				if (!dic2.TryGetValue(key3, out dic3))
				{
					lock (dic2)
					{
						if (!dic2.TryGetValue(key3, out dic3))
						{
							dic3 = new Dictionary<int, uint>();
							dic2.Add(key3, dic3);
						}
					}
				}
			}

			uint uid;
			if (!dic3.TryGetValue(key4, out uid))
			{
				if (key4 < 0) return FindUID(key1, key2, key3, 0);
				lock (nextUIDLock)
				{
					if (!dic3.TryGetValue(key4, out uid))
					{
						uid = this.nextUID++;
						dic3.Add(key4, uid);

						this.ComponentsTuple_4.Add(uid, new Tuple<int, int, int, int>(key1, key2, key3, key4));
					}
				}
			}
			return uid;
		}

		public uint FindUid(int[] keylist)
		{
			var uid = (uint)0;
			// Lengths 1 to 4 go to the matching overload. An empty array or one with more than
			// four keys returns 0.
			switch (keylist.Length)
			{
				case 1:
					return (uint)keylist[0];
				case 2:
					return FindUID(keylist[0], keylist[1]);
				case 3:
					return FindUID(keylist[0], keylist[1], keylist[2]);
				case 4:
					return FindUID(keylist[0], keylist[1], keylist[2], keylist[3]);
			}
			return uid;
		}

		public Tuple<int, int> TwoKeyTuple(uint UID)
		{
			Tuple<int, int> tuple = null;
			// This returns null when the identifier was not made by the two-key overload, for
			// example a single key or a three-key identifier.
			ComponentsTuple_2.TryGetValue(UID, out tuple);
			return tuple;
		}

		public Tuple<int, int, int> ThreeKeyTuple(uint UID)
		{
			Tuple<int, int, int> tuple = null;
			ComponentsTuple_3.TryGetValue(UID, out tuple);
			return tuple;
		}

		public Tuple<int, int, int, int> FourKeyTuple(uint UID)
		{
			Tuple<int, int, int, int> tuple = null;
			ComponentsTuple_4.TryGetValue(UID, out tuple);
			return tuple;
		}

		public string UIDName(uint UID)
		{
			// 1-key
			if (UID < MULTIKEY_START)
			{
				if (UID < 0 || UID >= nextUID) return string.Empty;
				// A single-key identifier is used directly as the index of its text in
				// UserVisibleText.
				return this.MyStringManager.UserVisibleText[(int)UID];
			}
			else
			{
				string entityName = null;
				// A cached name is returned without rebuilding it.
				if (UIDNames.TryGetValue(UID, out entityName))
					return entityName;
				else
				{
					try
					{
						Tuple<int, int> tuple_2 = null;
						if (ComponentsTuple_2.TryGetValue(UID, out tuple_2))
						{
							// The name is the text of each key joined by '|'. Keys 2 and 5 with
							// texts "A" and "B" give "A|B".
							entityName = MyStringManager.UserVisibleText[tuple_2.Item1] + "|" + MyStringManager.UserVisibleText[tuple_2.Item2];
							lock (UIDNames)
								UIDNames[UID] = entityName;
						}
						else
						{
							Tuple<int, int, int> tuple_3 = null;
							if (ComponentsTuple_3.TryGetValue(UID, out tuple_3))
							{
								entityName = MyStringManager.UserVisibleText[tuple_3.Item1] + "|" + MyStringManager.UserVisibleText[tuple_3.Item2] + "|" + MyStringManager.UserVisibleText[tuple_3.Item3];
								lock (UIDNames)
									UIDNames[UID] = entityName;
							}
							else
							{
								Tuple<int, int, int, int> tuple_4 = null;
								if (ComponentsTuple_4.TryGetValue(UID, out tuple_4))
								{
									entityName = MyStringManager.UserVisibleText[tuple_4.Item1] + "|" + MyStringManager.UserVisibleText[tuple_4.Item2] + "|" + MyStringManager.UserVisibleText[tuple_4.Item3] + "|" + MyStringManager.UserVisibleText[tuple_4.Item4];
									lock (UIDNames)
										UIDNames[UID] = entityName;
								}
							}
						}

						// This is null when a multi-key identifier is in none of the reverse maps.
						// Nothing is cached in that case, so the next call rebuilds the name.
						return entityName;
					}
					catch (Exception)
					{
						// Any exception while building the name gives an empty string, and nothing
						// is cached.
						return string.Empty;
					}
				}
			}
		}

		public uint GetUID(string entityname)
		{
			var entityid = (uint)0;
			if (UIDFromNames.TryGetValue(entityname, out entityid))
			{
				return entityid;
			}
			// The name is split on '|', each part is converted to its string index, and the
			// matching FindUID is called. "A|B" becomes two indices and then a two-key identifier,
			// reversing what UIDName builds.
			string[] allKeyset = entityname.Split('|');
			int Count = allKeyset.Length;

			switch (Count)
			{
				case 1:
					entityid = (uint)MyStringManager.GetStringIndex(entityname);
					break;
				case 2:
					entityid = FindUID(MyStringManager.GetStringIndex(allKeyset[0]), MyStringManager.GetStringIndex(allKeyset[1]));
					break;
				case 3:
					entityid = FindUID(MyStringManager.GetStringIndex(allKeyset[0]), MyStringManager.GetStringIndex(allKeyset[1]), MyStringManager.GetStringIndex(allKeyset[2]));
					break;
				case 4:
					entityid = FindUID(MyStringManager.GetStringIndex(allKeyset[0]), MyStringManager.GetStringIndex(allKeyset[1]), MyStringManager.GetStringIndex(allKeyset[2]), MyStringManager.GetStringIndex(allKeyset[3]));
					break;
				default:
					// A name with more than four parts returns 0 and is not cached.
					return entityid;
			}
			lock (UIDFromNames)
			{
				// Only names that resolve through one of the four cases reach this cache.
				UIDFromNames[entityname] = entityid;
			}
			return entityid;
		}

		public uint FindUID(string[] keyStrings)
		{
			var uid = (uint)0;
			// Works like GetUID without its cache. Any length other than 1 to 4 returns 0.
			switch (keyStrings.Length)
			{
				case 1:
					uid = (uint)MyStringManager.GetStringIndex(keyStrings[0]);
					break;
				case 2:
					uid = FindUID(MyStringManager.GetStringIndex(keyStrings[0]), MyStringManager.GetStringIndex(keyStrings[1]));
					break;
				case 3:
					uid = FindUID(MyStringManager.GetStringIndex(keyStrings[0]), MyStringManager.GetStringIndex(keyStrings[1]), MyStringManager.GetStringIndex(keyStrings[2]));
					break;
				case 4:
					uid = FindUID(MyStringManager.GetStringIndex(keyStrings[0]), MyStringManager.GetStringIndex(keyStrings[1]), MyStringManager.GetStringIndex(keyStrings[2]), MyStringManager.GetStringIndex(keyStrings[3]));
					break;
			}
			return uid;
		}

		public uint FindUID(List<string> keyStrings)
		{
			var uid = (uint)0;
			// Same conversion as the array overload, applied to a list.
			switch (keyStrings.Count)
			{
				case 1:
					uid = (uint)MyStringManager.GetStringIndex(keyStrings[0]);
					break;
				case 2:
					uid = FindUID(MyStringManager.GetStringIndex(keyStrings[0]), MyStringManager.GetStringIndex(keyStrings[1]));
					break;
				case 3:
					uid = FindUID(MyStringManager.GetStringIndex(keyStrings[0]), MyStringManager.GetStringIndex(keyStrings[1]), MyStringManager.GetStringIndex(keyStrings[2]));
					break;
				case 4:
					uid = FindUID(MyStringManager.GetStringIndex(keyStrings[0]), MyStringManager.GetStringIndex(keyStrings[1]), MyStringManager.GetStringIndex(keyStrings[2]), MyStringManager.GetStringIndex(keyStrings[3]));
					break;
			}
			return uid;
		}
	}
}
