/*
 * Lists the CLR and Revit types accepted as plain field values and tests a type against that list
 * by exact match, so nullable forms or subclasses of listed types are not accepted.
 */
using System;
using System.Collections.Generic;
using Autodesk.Revit.DB;


namespace Garriria.RevitPlugin.Utils.ExtStorage
{
    static class ExtensibleStorageConstants
    {

        public static List<Type> supportedSimpleTypes = new List<Type>() { typeof(Int32), typeof(Int16), typeof(Byte), typeof(Double), typeof(Single), typeof(Boolean), typeof(String), typeof(Guid), typeof(ElementId), typeof(XYZ), typeof(UV) };
        public static Boolean IsCompatibleSimpleType(this Type typeToInvestigate)
        {
            return supportedSimpleTypes.Contains(typeToInvestigate);
        }

    }
}
