using System;
using System.IO;
using System.Linq;
using System.Reflection;
using BelneLia.Ethylene.Common;

namespace BelneLia.Ethylene.Downstream.Tests
{
	/// <summary>What the job tests share: building a flowsheet as the designer does, and reaching a form's parts.</summary>
	internal static class TestSupport
	{
		/// <summary>Puts a new node in the place of another, taking over its feed stream and its outlets, as the toolbar's replace does.</summary>
		internal static T Replace<T>(EquipmentNodeBase node, T newNode) where T : EquipmentNodeBase
		{
			newNode.EquipmentFeedStream = node.EquipmentFeedStream;
			node.Upstream.Attach(node.MyStreamNumber, newNode);
			for (int i = 0; i < node.NumberStreams && i < newNode.NumberStreams; ++i)
				newNode.Attach(i, node.Downstream[i]);
			newNode.EnsureValidNames();
			node.DeleteNode(false);
			return newNode;
		}

		/// <summary>Sets a composition from name, mass percent pairs, as the composition grid does.</summary>
		internal static void SetComposition(MassFractionCompositionDatum fractions, params object[] pairs)
		{
			CompositionFraction target = fractions.FullCompositionDatum.CurrentValue;
			target.BeginUpdate();
			for (int n = 0; n < target.Count; n++)
				target[n] = 0;
			for (int i = 0; i < pairs.Length; i += 2)
				target[ComponentList.SpyroList.GetComponentByName((string)pairs[i]).CompositionIndex - 1] = (double)pairs[i + 1] / 100;
			target.EndUpdate();
		}

		/// <summary>The text of the newest report page that the action wrote in the temporary folder.</summary>
		internal static string NewReport(Action act)
		{
			DateTime start = DateTime.Now.AddSeconds(-1);
			act();
			return File.ReadAllText(new DirectoryInfo(Path.GetTempPath()).GetFiles("Report.*.html").Where(f => f.LastWriteTime >= start).OrderBy(f => f.LastWriteTime).Last().FullName);
		}

		/// <summary>A private field of the object or of a class it derives from.</summary>
		internal static object Field(object target, string name)
		{
			for (Type type = target.GetType(); type != null; type = type.BaseType)
			{
				FieldInfo field = type.GetField(name, BindingFlags.NonPublic | BindingFlags.Instance);
				if (field != null)
					return field.GetValue(target);
			}
			throw new MissingFieldException(name);
		}
	}
}
