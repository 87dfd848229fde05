/*
 * Converts an object's public properties to and from attributes of an XML element, using
 * TypeDescriptor so each property is found by name at run time. DataBase writes each property
 * whose serialization visibility is not Hidden with ToXmlNode, and XmlToWidget reads them back
 * with the same type cases: enums, Color, Extension.VarInfo, int, and a type-converter fallback.
 * CopyFrom copies browsable values between objects by property name. SubVariableNode is a tree
 * node over a SubVariableData, and its CopyNode uses CopyFrom to duplicate that data under the
 * parent VariableNode.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Xml;

namespace ScriptEditor
{
    [Serializable]
    public class DataBase
    {
        public DataBase(){ }

        /// <summary>
        /// Each attribute is matched to a property with the same name, and attributes that have no
        /// matching property are ignored. Because the xn parameter is passed by ref, callers must
        /// supply a variable.
        /// </summary>
        public void XmlToWidget(ref XmlNode xn)
        {
            // An attribute that fails to convert is skipped; the others are still applied.
            try
            {
                string strProperty = "";
                PropertyDescriptorCollection pdc = TypeDescriptor.GetProperties(this);
                
                foreach (XmlAttribute xa in xn.Attributes)
                {
                    try
                    {
                        if(xa != null)
                        {
                            // An attribute with an empty value leaves its property unchanged
                            // rather than clearing it.
                            if(xa.Value!="" && xa.Name != "")
                            {
                                strProperty = xa.Name;

                                PropertyDescriptor pd = pdc[strProperty];
                                if(pd != null)
                                {
                                    DesignerSerializationVisibilityAttribute d = (DesignerSerializationVisibilityAttribute)pd.Attributes[typeof(DesignerSerializationVisibilityAttribute)];
                                    if(d.Visibility != DesignerSerializationVisibility.Hidden)
                                    {
                                        if (pd != null)
                                        {
                                        
                                            // Enum.Parse also accepts a numeric string, so the
                                            // integer that ToXmlNode writes for an enum reads back
                                            // as the same member.
                                            if (pd.PropertyType.IsEnum)
                                                pdc[strProperty].SetValue(this, Enum.Parse(pdc[strProperty].PropertyType, xa.Value));
                                            else if (pd.PropertyType == typeof(Color))
                                                pdc[strProperty].SetValue(this, CommonFunctions.StringToColor(xa.Value));
                                            else if (pd.PropertyType == typeof(Extension.VarInfo))
                                            {
                                                // If the VarInfo text does not convert, the property
                                                // keeps its current value.
                                                if (Extension.VarInfo.ConvertFormXml(xa.Value, out Extension.VarInfo vi))
                                                    pdc[strProperty].SetValue(this, vi);
                                            }
                                            else
                                            {
                                                // An int that does not parse becomes 0. For example,
                                                // "42" sets 42 and "abc" sets 0, so a bad value
                                                // never keeps the old one.
                                                if(pd.PropertyType == typeof(int))
                                                {
                                                    if (int.TryParse(xa.Value, out int i))
                                                        pdc[strProperty].SetValue(this, i);
                                                    else
                                                        pdc[strProperty].SetValue(this, 0);
                                                }
                                                else
                                                    pdc[strProperty].SetValue(this, pd.Converter.ConvertFromInvariantString(xa.Value));
                                            }
                                        }
                                    }
                                
                                }
                            
                            }
                        }
                    }
                    catch (Exception) { }
                }
            }
            catch (Exception) { }
        }
        
        /// <summary>
        /// Builds an element named typeName with one attribute per non-hidden property. The element
        /// is created from xd but not appended to it, so the caller must attach it.
        /// </summary>
        public XmlNode ToXmlNode(string typeName, ref XmlDocument xd)
        {
            XmlElement xe = xd.CreateElement(typeName);
            PropertyDescriptorCollection pdc = TypeDescriptor.GetProperties(this);

            foreach (PropertyDescriptor pd in pdc)
            {
                if (pd != null && pd.Name is object)
                {
                    DesignerSerializationVisibilityAttribute d = (DesignerSerializationVisibilityAttribute)pd.Attributes[typeof(DesignerSerializationVisibilityAttribute)];
                    if (d.Visibility != DesignerSerializationVisibility.Hidden)
                    {
                        XmlAttribute xa = xd.CreateAttribute(pd.Name);
                        if (pd.PropertyType.IsEnum)
                        {
                            // Enums are written as their integer value, not their name.
                            xa.Value = ((int)pd.GetValue(this)).ToString();
                        }
                        else if (pd.PropertyType == typeof(Color))
                            xa.Value = CommonFunctions.ColorToString((Color)pd.GetValue(this));
                        else if (pd.PropertyType == typeof(Extension.VarInfo))
                        {
                            xa.Value = Extension.VarInfo.ConvertToStr((Extension.VarInfo)pd.GetValue(this));
                        }
                        else
                        {
                            // A null value leaves the attribute's value empty. The attribute is
                            // still appended, and XmlToWidget then skips it on reading.
                            if (pd.GetValue(this) != null)
                                xa.Value = pd.GetValue(this).ToString() ?? "";
                        }

                        xe.Attributes.Append(xa);
                    }
                }
            }

            return xe;
        }

        /// <summary>
        /// Copies values from origin into this object by matching property names. origin may be of
        /// any type, and a property missing on origin is skipped.
        /// </summary>
        public void CopyFrom(object origin)
        {
            try
            {
                // Passing true ignores custom type descriptors, so only the reflected properties
                // of each class take part.
                PropertyDescriptorCollection pdc = TypeDescriptor.GetProperties(this, true);
                PropertyDescriptorCollection poriginal = TypeDescriptor.GetProperties(origin, true);
                for (int i = 0; i < pdc.Count; i++)
                {
                    // Properties are paired by name. Parent and ID are never copied, so the target
                    // keeps its own place and identity.
                    PropertyDescriptor source = poriginal[pdc[i].Name];
                    if(pdc[i].IsBrowsable && source != null && pdc[i].Name != "Parent" && pdc[i].Name != "ID")
                    {
                        object obj = source.GetValue(origin);
                        // A null source value is not copied, so the target keeps its own value. An
                        // exception thrown by any setter ends the whole copy, leaving any
                        // properties not yet reached unchanged.
                        if(obj != null)
                        {
                            pdc[i].SetValue(this, obj);
                        }
                    }
                }
            }
            catch (Exception) { }
        }
    }
    /// <summary>
    /// Tree node that holds the SubVariableData it was built from.
    /// </summary>
    public class SubVariableNode : CustomTreeNode
    {
        public SubVariableData subVarBase;
        /// <summary>
        /// Taken from the data in the data constructor. The parameterless constructor leaves it 0
        /// and subVarBase null.
        /// </summary>
        public int ID { get; set; } = 0;
        public SubVariableNode(ref SubVariableData svds): base(ref svds)
        {
            subVarBase = svds;
            ID = svds.ID;
        }
        public SubVariableNode() : base()
        {
        }
        /// <summary>
        /// Reads through subVarBase, so it relies on the node having been built with data.
        /// </summary>
        public string VarName { 
            get
            {
                return subVarBase.VariableName;
            } 
        }
        /// <summary>
        /// Works on curNode, not on this instance. On success, svds holds the new data and newNode
        /// holds the node built over it.
        /// </summary>
        public bool CopyNode(ref SubVariableNode curNode, out SubVariableData svds, out SubVariableNode newNode)
        {
            // A copy is made only when the node sits under a VariableNode and carries a
            // SubVariableWidget. Otherwise both outputs are null and the result is false.
            if(curNode.Parent is VariableNode vnode && curNode.Tag is SubVariableWidget v)
            {
                svds = new SubVariableData();
                // The fresh data takes the source widget's values. Parent and ID are excluded by
                // CopyFrom, so the copy does not share the source's place or identity.
                svds.CopyFrom(v.subVarBase);
                svds.BindReset();
                // The parent VariableNode supplies a new sub-name and sub-variable ID for the
                // copy.
                SubVariableWidget widget = new SubVariableWidget(ref svds, vnode.GetNewSubName(),vnode.GetNewSubVarID());
                newNode = new SubVariableNode(ref svds);
                // Adds the new node to the parent, then Expand makes it visible in the tree.
                vnode.TryAddSubNodeData(ref newNode);
                vnode.Expand();
                return true;
            }
            svds = null;
            newNode = null;
            return false;
        }
    }

}
