/*
 * Attribute for a single method that holds an export name and a calling convention; it only stores
 * the values given to its constructors or property setters.
 */
using System;
using System.Runtime.InteropServices;

namespace RGiesecke.DllExport
{
    [AttributeUsage(AttributeTargets.Method, AllowMultiple = false)]
    internal class DllExportAttribute : Attribute
    {
        private CallingConvention _CallingConvention;
        private string _ExportName;

        /// <summary>
        /// Leaves ExportName null and CallingConvention at the enum's default zero value.
        /// </summary>
        public DllExportAttribute()
        {
        }
        /// <summary>
        /// Giving only a name selects StdCall as the calling convention.
        /// </summary>
        public DllExportAttribute(string exportName)
            : this(exportName, CallingConvention.StdCall)
        {
        }
        public DllExportAttribute(string exportName, CallingConvention callingConvention)
        {
            ExportName = exportName;
            CallingConvention = callingConvention;
        }

        public CallingConvention CallingConvention
        {
            get { return _CallingConvention; }
            set { _CallingConvention = value; }
        }

        public string ExportName
        {
            get { return _ExportName; }
            set { _ExportName = value; }
        }
    }
}
