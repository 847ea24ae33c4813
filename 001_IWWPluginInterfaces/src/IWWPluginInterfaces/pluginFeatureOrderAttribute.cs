/*
 * Declares an attribute allowed only on classes that holds an integer order fixed when it is
 * constructed and exposes it read-only through Order.
 */
using System;
using System.Windows.Forms;

using System.Xml.XPath;
using System.Xml.Schema;
using System.Resources;
using WWInstaller;

namespace IWWPluginInterfaces
{
    /// <summary>
    /// Attribute to set the Order of Adding Feature 
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class pluginFeatureOrderAttribute : Attribute
    {
        private Int32 order;
        public pluginFeatureOrderAttribute(Int32 _order)
        {
            order = _order;
        }
        public Int32 Order
        {
            get
            {
                return order;
            }
        }
    }
}
