using System;
using System.Globalization;

namespace BelneLia.Ethylene.Downstream
{
	/// <summary>
	/// Static support functions for datums.
	/// </summary>
	public static class ParameterDatumSupport
	{
		#region Static Operations

		#region Access Operations

		/// <summary>
		/// Gets the value of a datum for a given key. Null is returned if the datum is not BaseParameterDatum i.e. a singleton.
		/// </summary>
		/// <param name="datum">The datum to get the value from</param>
		/// <param name="key">Key to the value</param>
		/// <returns>The value at given key.</returns>
		public static object GetDatumValue(Datum datum, object key)
		{
			if (datum is BaseParameterDatum)
				return (datum as BaseParameterDatum).GetKeyValueAsObject(key);
			else
				return null;
		}

		/// <summary>
		/// Sets the value of a datum for a given key. Nothing is done if the datum is not BaseParameterDatum i.e. a singleton.
		/// </summary>
		/// <param name="datum">The datum to get the value from</param>
		/// <param name="key">Key to the value</param>
		/// <param name="value">Value to write</param>
		public static void SetDatumValue(Datum datum, object key, object value)
		{
			if (datum is BaseParameterDatum)
				(datum as BaseParameterDatum).SetKeyValueAsObject(key, value);
		}

		/// <summary>
		/// Set the type bits of the behaviour
		/// </summary>
		/// <param name="datum">The datum</param>
		/// <param name="behaviour">The type bits to set</param>
		public static void SetDatumBehaviourType(BaseParameterDatum datum, DatumBehaviour behaviour)
		{
			if (datum != null)
				datum.Behaviour = (datum.Behaviour & (DatumBehaviour)(-256)) | behaviour;
		}
		#endregion

		#region Utilities

		/// <summary>Clear all datums of the given behaviour</summary>
		/// <param name="rootDatum">Where to start clearing</param>
		/// <param name="behaviour">Behaviour</param>
		/// <param name="key">Key</param>
		public static void ClearDatums(Datum rootDatum, DatumBehaviour behaviour, object key)
		{
			if (rootDatum != null)
			{
				DatumCollection collection = rootDatum as DatumCollection;
				if (collection != null)
				{
					foreach(Datum datum in collection.DatumList)
					{
						ClearDatums(datum, behaviour, key);
					}
				}
				else
				{
					BaseParameterDatum baseParameter = rootDatum as BaseParameterDatum;
					if (baseParameter != null)
					{
						// An exact match is needed, so a datum with extra behaviour bits is not
						// cleared.
						if (baseParameter.Behaviour == behaviour)
							baseParameter.Clear(key);
					}
				}
			}
		}
		
		/// <summary>Recursive helper function to make list of all datums</summary>
		/// <param name="node">Node</param>
		/// <param name="list">List</param>
		private static void DatumList(EquipmentNodeBase node, DatumCollection list)
		{
			if (node == null || list == null)
				return;
			try
			{	// overlap is possible.
				// ArgumentException is swallowed because a node's datums can be reached from more
				// than one upstream path.
				list.AddDatum(node.Datums);
			}
			catch (ArgumentException)
			{
			}
			foreach (EquipmentNodeBase downStreamNode in node.Downstream)
			{
				DatumList(downStreamNode, list);
			}
		}
		
		/// <summary> Generate the complete list of datums. Garbage collection will clean this up.
		/// </summary>
		public static DatumCollection DatumList(EquipmentNodeBase root)
		{
			if (root == null)
				return null;
			DatumCollection result = new DatumCollection("AllDatums", "All datums", "All datums", null, root.FlowsheetModel);
			DatumList(root, result);
			return result;
		}
		
		/// <summary>
		/// Check to see if there is a datum of the specified type
		/// </summary>
		/// <param name="datums">Flowsheet datums</param>
		/// <param name="type">Type</param>
		/// <param name="behaviour">Behaviour</param>
		public static bool DatumsTypePresent(DatumCollection datums, DatumType type, DatumBehaviour behaviour)
		{
			foreach(Datum d in datums.DatumList)
			{
				DatumCollection dc = d as DatumCollection;
				if (dc != null)
				{
					if (DatumsTypePresent(dc, type, behaviour))
						return true;
				}
				else
				{
					BaseParameterDatum bpd = d as BaseParameterDatum;
					if (bpd != null && bpd.Behaviour == behaviour)
					{
						// Each test skips the datum if it has a bit in the mask that type lacks.
						// For example, with type 0b011 in the mask, a datum with 0b100 is skipped.
						if (((d.TypeOfDatum & DatumType.ParamMask) | (type & DatumType.ParamMask)) != (type & DatumType.ParamMask)) continue;
						if (((d.TypeOfDatum & DatumType.TypeMask) | (type & DatumType.TypeMask)) != (type & DatumType.TypeMask)) continue;
						if (((d.TypeOfDatum & DatumType.DimensionMask) | (type & DatumType.DimensionMask)) != (type & DatumType.DimensionMask)) continue;
						return true;
					}
				}
			}
			return false;
		}
		

		/// <summary>Copy the key data. This only copies data types that are BaseParameterDatums.</summary>
		/// <param name="fromKey">From which key.</param>
		/// <param name="toKey">To which key.</param>
		/// <param name="equipmentNode">All the datum i.e. entire flowsheet.</param>
		/// <param name="forceDeepCopy">Copy the value even if the datum is a reference</param>
		internal static void CopyKeyData(object fromKey, object toKey, EquipmentNodeBase equipmentNode, bool forceDeepCopy)
		{
			if (equipmentNode == null || !equipmentNode.FlowsheetModel.Keys.Contains(fromKey))
				return;
			// The target key is created before the copy, so every datum can receive it.
			if (!equipmentNode.FlowsheetModel.Keys.Contains(toKey))
				equipmentNode.FlowsheetModel.AddKey(toKey);
			DatumCollection allDatums = DatumList(equipmentNode);
			try
			{
				allDatums.CopyKeyData(fromKey, toKey, forceDeepCopy);
			}
			finally
			{
				// The temporary collection is cleared whether or not the copy succeeds.
				allDatums.ClearAllDatums();
			}
		}
		
		/// <summary> Convert the given value with the given datum to
		/// display units.
		/// </summary>
		/// <param name="datum">The datum holding the units. If it has no units the value is returned unchanged.</param>
		/// <param name="internalValue">The value in internal units</param>
		/// <returns>The converted value in display units.</returns>
		public static double ConvertToDisplay(Datum datum, double internalValue)
		{
			BaseParameterDatum availableDatum = datum as BaseParameterDatum;
			if (availableDatum != null && availableDatum.Units != null )
				return availableDatum.CurrentUnits.Display.External(internalValue);
			else
				return internalValue;
		}

		/// <summary>Find and build a path to given datum. </summary>
		/// <param name="datum">Required datum</param>
		/// <param name="parent">Where to start searching</param>
		/// <returns>Path i.e. 0.1.0.datum</returns>
		public static string BuildDatumPath(Datum datum, DatumCollection parent)
		{
			if (datum == null || parent == null)
				return null;
			if (datum == parent)
			{
				// Each level of a path is written as "\index.id", for example "\0.Feed\2.Temp".
				// The root itself is "\".
				return @"\";
			}
			for (int i=0;i<parent.DatumList.Count;i++)
			{
				if (parent.DatumList[i] is DatumCollection)
				{
					string path = BuildDatumPath(datum, parent.DatumList[i] as DatumCollection);
					if (!String.IsNullOrEmpty(path))
					{
						return @"\" + i.ToString(CultureInfo.InvariantCulture) + "." + parent.DatumList[i].Id + path;
					}
				}
				else
				{
					if (parent.DatumList[i] == datum)
					{
						return @"\" + i.ToString(CultureInfo.InvariantCulture) + "." + parent.DatumList[i].Id;
					}
				}
			}
			return null;
		}
		

		/// <summary>Find the datum that is specified by the specified path.</summary>
		/// <param name="path">Path i.e. 0.1.0.datum</param>
		/// <param name="root">Starting position</param>
		/// <returns>The datum</returns>
		public static Datum GetDatumFromPath(string path, DatumCollection root)
		{
			if (String.IsNullOrEmpty(path) || root == null)
				return null;
			// Leading separators are dropped, and a path that is empty afterwards means the root.
			path = path.TrimStart(new char[] {'\\'});
			if (String.IsNullOrEmpty(path))
			{
				return root;
			}
			string[] subpaths = path.Split(new char[] {'\\'});
			string firstPath = subpaths[0];
			if (subpaths.Length > 1)
			{
				path = path.Substring(path.IndexOf('\\'));
			}
			else
			{
				path = "";
			}
			// A segment without '.' or with a non-numeric index throws instead of returning null.
			int index = Convert.ToInt32(firstPath.Substring(0, firstPath.IndexOf('.')), CultureInfo.InvariantCulture);
			string id = firstPath.Substring(firstPath.IndexOf('.')+1);
			if (index < root.DatumList.Count)
			{
				Datum result = root.DatumList[index];
				// The id must match as well as the index, so a reordered list yields null rather
				// than the wrong datum.
				if (result.Id != id)
					return null;
				if (String.IsNullOrEmpty(path))
				{
					return result;
				}
				DatumCollection rootResult = result as DatumCollection;
				if (rootResult != null)
				{
					return GetDatumFromPath(path, rootResult);
				}
			}
			return null;
		}
		#endregion
		#endregion
	}
}
