using System;
using UnityEngine;

namespace GameCommon {
	/// <summary>
	/// Marks an InspectorDict field so the inspector draws it as key/value rows.
	/// </summary>
	[AttributeUsage(AttributeTargets.Field)]
	public class DictAttribute : PropertyAttribute {
	}
}
