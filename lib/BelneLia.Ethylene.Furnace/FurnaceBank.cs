/*
 * Holds a furnace bank's feed streams, headers, furnace types, furnaces and line-ups, and reads
 * and writes them as one furnaceBank XML element. ReadXml fills the lists in a fixed order:
 * streams, headers, types, furnaces, then line-ups. Each later element refers to earlier ones by
 * name through Find, which matches case-insensitively and throws FormatException for a name it
 * cannot resolve. Each furnace's header allocations go into the shared FurnaceHeaderConnections,
 * which both GenerateDefaultLineUp and WriteXml read back per furnace. AddHeaderStreams fills in a
 * line-up's stream-to-header routing after its explicit stream elements, so those take precedence,
 * and WriteXml writes every routing, the filled-in ones included.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Xml;
using System.Xml.XPath;
using BelneLia.Ethylene.Common;

namespace BelneLia.Ethylene.Furnace
{
	/// <summary>
	/// A configured furnace bank: its feed streams, feed headers, furnaces (with their types and
	/// regression sets), how the furnaces are connected to the headers, and its line-ups.
	/// </summary>
	/// <remarks>
	/// The bank is kept as XML (ReadXml / WriteXml), values in internal units:
	/// <code>
	/// &lt;furnaceBank name="Bank 1" dbSeq="1"&gt;
	///   &lt;feedStream name="Naphtha" description="Full range naphtha" type="Feed"/&gt;
	///   &lt;feedHeader name="Header A" dbSeq="1"&gt;&lt;stream name="Naphtha"/&gt;&lt;/feedHeader&gt;
	///   &lt;furnaceType name="Type 1" minFlowrate="20" maxFlowrate="40" endOfLifeFlowrate="36"
	///       minSteamHC="0.4" maxSteamHC="0.8" defaultCITemp="873"&gt;
	///     &lt;regressionSet name="Naphtha COT" dbSeq="1" controlFunction="COT" controlEquation="COT"
	///         controlUnits="Temperature" controlMin="1083" controlMax="1133" defaultControl="1108"
	///         defaultSteamHC="0.5"&gt;&lt;correlations&gt;...&lt;/correlations&gt;&lt;/regressionSet&gt;
	///   &lt;/furnaceType&gt;
	///   &lt;furnace name="F1" description="" type="Type 1" coils="4" maxTmt="1373" minFiredDuty="30000"
	///       maxFiredDuty="90000" firingEfficiency="0.92" defaultRegression="Naphtha COT" equivalence="A"&gt;
	///     &lt;header name="Header A" allocation="1"/&gt;
	///   &lt;/furnace&gt;
	///   &lt;lineUp name="Normal" dbSeq="1" type="Furnace" priority="None"&gt;
	///     &lt;stream name="Naphtha" header="Header A"/&gt;
	///     &lt;furnace name="F1" regression="Naphtha COT"&gt;&lt;allocation stream="Naphtha" value="1" locked="false"/&gt;&lt;/furnace&gt;
	///   &lt;/lineUp&gt;
	/// &lt;/furnaceBank&gt;
	/// </code>
	/// The correlations element is the one CorrelationFormulaSet.ReadRegressionSet reads. A line-up
	/// stream without a stream element goes to the header that lists it.
	/// </remarks>
	public class FurnaceBank
	{
		private readonly List<FeedStream> _feedStreams = new List<FeedStream>();
		private readonly List<FeedHeader> _feedHeaders = new List<FeedHeader>();
		private readonly List<FurnaceType> _furnaceTypes = new List<FurnaceType>();
		private readonly List<SRFurnace> _furnaces = new List<SRFurnace>();
		private readonly List<LineUp> _lineUps = new List<LineUp>();
		/// <summary>
		/// Built by the constructor with a reference back to this bank; ReadXml adds one
		/// FurnaceHeaderInfo to it for each furnace it reads.
		/// </summary>
		private readonly FurnaceHeaderConnections _furnaceHeaderConnections;

		private FurnaceBank(string name)
		{
			Name = name;
			_furnaceHeaderConnections = new FurnaceHeaderConnections(this);
		}

		public string Name { get; private set; }

		/// <summary>
		/// Null when the element has no dbSeq attribute; WriteSequence then leaves the attribute
		/// out, so a missing sequence stays missing across a write and a read.
		/// </summary>
		public int? DBSeq { get; set; }

		/// <summary>Whether the bank has changed since it was read.</summary>
		public bool IsDirty { get; set; }

		/// <summary>Whether the line-ups have changed since the bank was read.</summary>
		public bool LineupsAreDirty { get; set; }

		/// <summary>
		/// The list itself is returned, not a copy, so a caller's additions or removals change the
		/// bank directly.
		/// </summary>
		public IList<FeedStream> FeedStreams
		{
			get { return _feedStreams; }
		}

		public IList<FeedHeader> FeedHeaders
		{
			get { return _feedHeaders; }
		}

		public IList<SRFurnace> Furnaces
		{
			get { return _furnaces; }
		}

		public IList<LineUp> LineUps
		{
			get { return _lineUps; }
		}

		public FurnaceHeaderConnections FurnaceHeaderConnections
		{
			get { return _furnaceHeaderConnections; }
		}

		public FeedStream GetFeedStreamByName(string name)
		{
			// Ordinal, case-insensitive match that returns the first hit or null; unlike the
			// private Find it does not throw for an unknown name.
			return _feedStreams.Find(s => String.Compare(s.Name, name, StringComparison.OrdinalIgnoreCase) == 0);
		}

		public SRFurnace GetFurnaceByName(string name)
		{
			return _furnaces.Find(f => String.Compare(f.Name, name, StringComparison.OrdinalIgnoreCase) == 0);
		}

		/// <summary>
		/// Adds a furnace line-up named "Default" that follows the header connections: each furnace
		/// takes from each header its allocation, shared equally by the streams of that header, and
		/// runs on its default regression set.
		/// </summary>
		public void GenerateDefaultLineUp()
		{
			LineUp lineUp = new LineUp("Default", LineUpType.Furnace, LineUpPriority.None);
			// Routing is set first, so every stream listed by a header has a header in the new
			// line-up before the furnace allocations are built.
			AddHeaderStreams(lineUp);
			foreach (SRFurnace furnace in _furnaces)
			{
				// An empty regression name makes FurnaceLineUp fall back to the furnace's default
				// regression set.
				FurnaceLineUp furnaceLineUp = new FurnaceLineUp(furnace, "");
				FurnaceHeaderInfo info = _furnaceHeaderConnections.GetFurnaceHeaderInfo(furnace.Name);
				// A furnace without header info still gets a line-up entry, only with no
				// allocations.
				if (info != null)
				{
					foreach (FeedHeaderAllocation allocation in info.FeedHeaderAllocations)
					{
						foreach (FeedStream stream in allocation.FeedHeader.FeedStreams)
						{
							// The header's allocation is split evenly over its streams, unlocked:
							// allocation 1 to a header listing two streams gives each stream 0.5.
							// A header with no streams runs this loop zero times, so the division
							// never happens with a zero count.
							furnaceLineUp.FeedStreamAllocations.Add(new FeedStreamAllocation(stream, allocation.Allocation / allocation.FeedHeader.FeedStreams.Count, false));
						}
					}
				}
				lineUp.FurnaceLineUps.Add(furnaceLineUp);
			}
			_lineUps.Add(lineUp);
			// Both flags are set, because adding a line-up changes the bank and its line-ups
			// alike.
			IsDirty = true;
			LineupsAreDirty = true;
		}

		/// <summary>
		/// Sends each stream of the line-up that has no header yet to the header that lists it.
		/// </summary>
		private void AddHeaderStreams(LineUp lineUp)
		{
			// Headers are walked in list order, so when two headers list the same stream the first
			// one wins; by the time the later header is reached, the stream is already routed.
			foreach (FeedHeader header in _feedHeaders)
			{
				foreach (FeedStream stream in header.FeedStreams)
				{
					// GetFeedStreamHeader returns an empty FeedStreamHeader rather than null for
					// an unrouted stream, hence the test on its FeedStream.
					if (lineUp.GetFeedStreamHeader(stream.Name).FeedStream == null)
					{
						lineUp.FeedStreamHeaders.Add(new FeedStreamHeader(stream, header));
					}
				}
			}
		}

		#region XML

		/// <summary>
		/// Reads a bank from its furnaceBank element (see the remarks of the class).
		/// </summary>
		public static FurnaceBank ReadXml(XPathNavigator reader)
		{
			// The name is set before any lookup, since Find's error message quotes it.
			FurnaceBank bank = new FurnaceBank(reader.GetAttribute("name", ""));
			bank.DBSeq = Sequence(reader);
			foreach (XPathNavigator node in reader.Select("feedStream"))
			{
				// Enum.Parse ignores case here, and a type text that matches no enum member throws
				// ArgumentException.
				bank._feedStreams.Add(new FeedStream(node.GetAttribute("name", ""), node.GetAttribute("description", ""),
					(FeedStreamType)Enum.Parse(typeof(FeedStreamType), node.GetAttribute("type", ""), true)));
			}
			foreach (XPathNavigator node in reader.Select("feedHeader"))
			{
				// Names must match feed streams read in the loop above; an unknown one stops the
				// whole read with FormatException.
				FeedHeader header = new FeedHeader(node.GetAttribute("name", "")) { DBSeq = Sequence(node) };
				foreach (XPathNavigator stream in node.Select("stream"))
				{
					header.FeedStreams.Add(bank.Find(bank._feedStreams, stream.GetAttribute("name", ""), s => s.Name));
				}
				bank._feedHeaders.Add(header);
			}
			foreach (XPathNavigator node in reader.Select("furnaceType"))
			{
				bank._furnaceTypes.Add(ReadFurnaceType(node));
			}
			foreach (XPathNavigator node in reader.Select("furnace"))
			{
				// The type lookup needs the furnace types read first; the furnace also gets a
				// reference to this bank.
				SRFurnace furnace = new SRFurnace(bank, node.GetAttribute("name", ""), bank.Find(bank._furnaceTypes, node.GetAttribute("type", ""), t => t.Name))
				{
					Description = node.GetAttribute("description", ""),
					NumberOfCoils = XmlConvert.ToInt32(node.GetAttribute("coils", "")),
					MaxTmt = Number(node, "maxTmt"),
					MinFiredDuty = Number(node, "minFiredDuty"),
					MaxFiredDuty = Number(node, "maxFiredDuty"),
					FiringEfficiency = Number(node, "firingEfficiency"),
					DefaultRegressionName = node.GetAttribute("defaultRegression", ""),
					Equivalence = node.GetAttribute("equivalence", "")
				};
				// Created even when the furnace lists no header, so every furnace read has an
				// entry in the connections.
				FurnaceHeaderInfo info = new FurnaceHeaderInfo(furnace);
				foreach (XPathNavigator header in node.Select("header"))
				{
					// A missing allocation attribute reads as 0 through Number.
					info.FeedHeaderAllocations.Add(new FeedHeaderAllocation(bank.Find(bank._feedHeaders, header.GetAttribute("name", ""), h => h.Name), Number(header, "allocation")));
				}
				bank._furnaces.Add(furnace);
				bank._furnaceHeaderConnections.Furnaces.Add(info);
			}
			foreach (XPathNavigator node in reader.Select("lineUp"))
			{
				string priority = node.GetAttribute("priority", "");
				LineUp lineUp = new LineUp(node.GetAttribute("name", ""), (LineUpType)Enum.Parse(typeof(LineUpType), node.GetAttribute("type", ""), true),
					priority.Length == 0 ? LineUpPriority.None : (LineUpPriority)Enum.Parse(typeof(LineUpPriority), priority, true)) { DBSeq = Sequence(node) };
				foreach (XPathNavigator stream in node.Select("stream"))
				{
					lineUp.FeedStreamHeaders.Add(new FeedStreamHeader(bank.Find(bank._feedStreams, stream.GetAttribute("name", ""), s => s.Name),
						bank.Find(bank._feedHeaders, stream.GetAttribute("header", ""), h => h.Name)));
				}
				// Called after the explicit stream elements, so those routings are kept and only
				// header streams not yet routed are added.
				bank.AddHeaderStreams(lineUp);
				foreach (XPathNavigator furnace in node.Select("furnace"))
				{
					// The furnace must already be in the bank; an empty regression attribute
					// leaves the furnace's default in effect.
					FurnaceLineUp furnaceLineUp = new FurnaceLineUp(bank.Find(bank._furnaces, furnace.GetAttribute("name", ""), f => f.Name), furnace.GetAttribute("regression", ""));
					foreach (XPathNavigator allocation in furnace.Select("allocation"))
					{
						string locked = allocation.GetAttribute("locked", "");
						// A missing locked attribute means unlocked; otherwise
						// XmlConvert.ToBoolean accepts true, false, 1 or 0.
						furnaceLineUp.FeedStreamAllocations.Add(new FeedStreamAllocation(bank.Find(bank._feedStreams, allocation.GetAttribute("stream", ""), s => s.Name),
							Number(allocation, "value"), locked.Length > 0 && XmlConvert.ToBoolean(locked)));
					}
					lineUp.FurnaceLineUps.Add(furnaceLineUp);
				}
				bank._lineUps.Add(lineUp);
			}
			return bank;
		}

		private static FurnaceType ReadFurnaceType(XPathNavigator node)
		{
			FurnaceType type = new FurnaceType(node.GetAttribute("name", ""))
			{
				MinFlowrate = Number(node, "minFlowrate"),
				MaxFlowrate = Number(node, "maxFlowrate"),
				EndOfLifeFlowrate = Number(node, "endOfLifeFlowrate"),
				MinSteamHC = Number(node, "minSteamHC"),
				MaxSteamHC = Number(node, "maxSteamHC"),
				DefaultCITemp = Number(node, "defaultCITemp")
			};
			foreach (XPathNavigator set in node.Select("regressionSet"))
			{
				// The correlations are kept as raw XML text from OuterXml; when the element is
				// absent the text is empty, and WriteFurnaceType then writes nothing for it.
				XPathNavigator correlations = set.SelectSingleNode("correlations");
				ControlFunction control = new ControlFunction(set.GetAttribute("controlFunction", ""), set.GetAttribute("controlEquation", ""),
					Units.GetUnitSetById(set.GetAttribute("controlUnits", "")));
				type.RegressedRegressionSets.Add(new RegressionDataSet(set.GetAttribute("name", ""), control, correlations == null ? "" : correlations.OuterXml)
				{
					DBSeq = Sequence(set),
					ControlMin = Number(set, "controlMin"),
					ControlMax = Number(set, "controlMax"),
					DefaultControlValue = Number(set, "defaultControl"),
					DefaultSteamHCRatio = Number(set, "defaultSteamHC")
				});
			}
			return type;
		}

		private T Find<T>(List<T> items, string name, Func<T, string> itemName) where T : class
		{
			// Ordinal, case-insensitive comparison through the supplied name selector; the first
			// match wins.
			T item = items.Find(i => String.Compare(itemName(i), name, StringComparison.OrdinalIgnoreCase) == 0);
			if (item == null)
			{
				// typeof(T).Name names the kind of item in the message, for example FeedHeader.
				throw new FormatException(String.Format(CultureInfo.CurrentCulture, "Furnace bank {0} refers to an unknown {1} '{2}'.", Name, typeof(T).Name, name));
			}
			return item;
		}

		private static double Number(XPathNavigator node, string name)
		{
			string text = node.GetAttribute(name, "");
			// A missing attribute and an empty one both give 0. XmlConvert parses the invariant
			// XML number form, so the decimal separator does not depend on the current culture.
			return text.Length == 0 ? 0 : XmlConvert.ToDouble(text);
		}

		private static int? Sequence(XPathNavigator node)
		{
			string text = node.GetAttribute("dbSeq", "");
			// A missing attribute gives null rather than 0, so the item keeps no sequence.
			return text.Length == 0 ? (int?)null : XmlConvert.ToInt32(text);
		}

		/// <summary>
		/// Writes the bank as its furnaceBank element.
		/// </summary>
		public void WriteXml(XmlWriter writer)
		{
			// Elements are written in the same order ReadXml reads them, so every name a later
			// element refers to is already defined when it is read back.
			writer.WriteStartElement("furnaceBank");
			writer.WriteAttributeString("name", Name);
			WriteSequence(writer, DBSeq);
			foreach (FeedStream stream in _feedStreams)
			{
				writer.WriteStartElement("feedStream");
				writer.WriteAttributeString("name", stream.Name);
				writer.WriteAttributeString("description", stream.Description);
				writer.WriteAttributeString("type", stream.StreamType.ToString());
				writer.WriteEndElement();
			}
			foreach (FeedHeader header in _feedHeaders)
			{
				writer.WriteStartElement("feedHeader");
				writer.WriteAttributeString("name", header.Name);
				WriteSequence(writer, header.DBSeq);
				foreach (FeedStream stream in header.FeedStreams)
				{
					writer.WriteStartElement("stream");
					writer.WriteAttributeString("name", stream.Name);
					writer.WriteEndElement();
				}
				writer.WriteEndElement();
			}
			foreach (FurnaceType type in _furnaceTypes)
			{
				WriteFurnaceType(writer, type);
			}
			foreach (SRFurnace furnace in _furnaces)
			{
				writer.WriteStartElement("furnace");
				writer.WriteAttributeString("name", furnace.Name);
				writer.WriteAttributeString("description", furnace.Description);
				// Writes TypeName, which ReadXml resolves back to the furnace type by name.
				writer.WriteAttributeString("type", furnace.TypeName);
				writer.WriteAttributeString("coils", XmlConvert.ToString(furnace.NumberOfCoils));
				writer.WriteAttributeString("maxTmt", XmlConvert.ToString(furnace.MaxTmt));
				writer.WriteAttributeString("minFiredDuty", XmlConvert.ToString(furnace.MinFiredDuty));
				writer.WriteAttributeString("maxFiredDuty", XmlConvert.ToString(furnace.MaxFiredDuty));
				writer.WriteAttributeString("firingEfficiency", XmlConvert.ToString(furnace.FiringEfficiency));
				writer.WriteAttributeString("defaultRegression", furnace.DefaultRegressionName);
				writer.WriteAttributeString("equivalence", furnace.Equivalence);
				// Header allocations come from the shared connections, so a furnace with no info
				// writes no header elements.
				FurnaceHeaderInfo info = _furnaceHeaderConnections.GetFurnaceHeaderInfo(furnace.Name);
				if (info != null)
				{
					foreach (FeedHeaderAllocation allocation in info.FeedHeaderAllocations)
					{
						writer.WriteStartElement("header");
						writer.WriteAttributeString("name", allocation.FeedHeader.Name);
						writer.WriteAttributeString("allocation", XmlConvert.ToString(allocation.Allocation));
						writer.WriteEndElement();
					}
				}
				writer.WriteEndElement();
			}
			foreach (LineUp lineUp in _lineUps)
			{
				writer.WriteStartElement("lineUp");
				writer.WriteAttributeString("name", lineUp.Name);
				WriteSequence(writer, lineUp.DBSeq);
				writer.WriteAttributeString("type", lineUp.LineUpType.ToString());
				// The priority is always written, None included, which ReadXml parses back the
				// same way.
				writer.WriteAttributeString("priority", lineUp.LineUpPriority.ToString());
				foreach (FeedStreamHeader streamHeader in lineUp.FeedStreamHeaders)
				{
					writer.WriteStartElement("stream");
					writer.WriteAttributeString("name", streamHeader.FeedStream.Name);
					writer.WriteAttributeString("header", streamHeader.FeedHeader.Name);
					writer.WriteEndElement();
				}
				foreach (FurnaceLineUp furnaceLineUp in lineUp.FurnaceLineUps)
				{
					writer.WriteStartElement("furnace");
					writer.WriteAttributeString("name", furnaceLineUp.Furnace.Name);
					writer.WriteAttributeString("regression", furnaceLineUp.RegressionName);
					foreach (FeedStreamAllocation allocation in furnaceLineUp.FeedStreamAllocations)
					{
						writer.WriteStartElement("allocation");
						writer.WriteAttributeString("stream", allocation.FeedStream.Name);
						writer.WriteAttributeString("value", XmlConvert.ToString(allocation.Allocation));
						// XmlConvert writes lowercase true or false, which ReadXml's ToBoolean
						// reads back.
						writer.WriteAttributeString("locked", XmlConvert.ToString(allocation.IsLocked));
						writer.WriteEndElement();
					}
					writer.WriteEndElement();
				}
				writer.WriteEndElement();
			}
			writer.WriteEndElement();
		}

		private static void WriteFurnaceType(XmlWriter writer, FurnaceType type)
		{
			writer.WriteStartElement("furnaceType");
			writer.WriteAttributeString("name", type.Name);
			writer.WriteAttributeString("minFlowrate", XmlConvert.ToString(type.MinFlowrate));
			writer.WriteAttributeString("maxFlowrate", XmlConvert.ToString(type.MaxFlowrate));
			writer.WriteAttributeString("endOfLifeFlowrate", XmlConvert.ToString(type.EndOfLifeFlowrate));
			writer.WriteAttributeString("minSteamHC", XmlConvert.ToString(type.MinSteamHC));
			writer.WriteAttributeString("maxSteamHC", XmlConvert.ToString(type.MaxSteamHC));
			writer.WriteAttributeString("defaultCITemp", XmlConvert.ToString(type.DefaultCITemp));
			foreach (RegressionDataSet set in type.RegressedRegressionSets)
			{
				writer.WriteStartElement("regressionSet");
				writer.WriteAttributeString("name", set.Name);
				WriteSequence(writer, set.DBSeq);
				writer.WriteAttributeString("controlFunction", set.ControlFunction.Name);
				writer.WriteAttributeString("controlEquation", set.ControlFunction.Equation);
				// A null unit set is written as an empty id.
				writer.WriteAttributeString("controlUnits", set.ControlFunction.UnitSet == null ? "" : set.ControlFunction.UnitSet.Id);
				writer.WriteAttributeString("controlMin", XmlConvert.ToString(set.ControlMin));
				writer.WriteAttributeString("controlMax", XmlConvert.ToString(set.ControlMax));
				writer.WriteAttributeString("defaultControl", XmlConvert.ToString(set.DefaultControlValue));
				writer.WriteAttributeString("defaultSteamHC", XmlConvert.ToString(set.DefaultSteamHCRatio));
				if (!String.IsNullOrEmpty(set.CorrelationsXml))
				{
					// The stored text is parsed again and copied as nodes, so the correlations
					// element is written nested under regressionSet rather than as escaped text.
					writer.WriteNode(new XPathDocument(new StringReader(set.CorrelationsXml)).CreateNavigator(), true);
				}
				writer.WriteEndElement();
			}
			writer.WriteEndElement();
		}

		private static void WriteSequence(XmlWriter writer, int? dbSeq)
		{
			if (dbSeq.HasValue)
			{
				// Written only when set, matching Sequence's null for a missing attribute.
				writer.WriteAttributeString("dbSeq", XmlConvert.ToString(dbSeq.Value));
			}
		}

		#endregion
	}
}
