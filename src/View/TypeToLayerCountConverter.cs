/*
 * One-way WPF converter that shows the layer count of a Revit type's compound structure, or 0 when
 * there is none.
 */
using Autodesk.Revit.DB;
using System;
using System.Windows.Data;

namespace Garriria.RevitPlugin.View
{
    [ValueConversion(typeof(Element), typeof(int))]
    internal class TypeToLayerCountConverter : IValueConverter
	{
		public object Convert(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
            // Null and types that are not host object types both fail this test and yield 0.
            if (!(value is HostObjAttributes))
			{
				return 0;
			}
			CompoundStructure cs = (value as HostObjAttributes).GetCompoundStructure();
			// A missing compound structure also counts as 0 layers.
			if (cs == null)
			{
				return 0;
			}
			return cs.LayerCount;
		}

		public object ConvertBack(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			throw new NotImplementedException();
		}
	}
}
