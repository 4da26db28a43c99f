/*
 * Walks object graphs of XML-serializable types by reflection, following only properties that
 * carry an attribute from System.Xml.Serialization. removeConstrainedNodes prunes each object
 * whose string property mapped to the XML attribute "constrained" holds one of the given values: a
 * pruned child property is set to null, pruned list items are removed from their list in place,
 * and reflection argument or access errors come out as BrIllegalFormatException. updateChild fills
 * empty "constrained" values top-down, so an object with no value of its own takes the nearest
 * ancestor's value. The pruning pass rejects arrays, but the update pass walks their elements.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using System.Reflection;
using System.Collections;

namespace Norvirex.DataControl
{
    public class BrConstrainedHelper
    {
        /// <summary>
        /// Compared only with string positional constructor arguments of XmlAttributeAttribute, so
        /// [XmlAttribute("constrained")] marks the property and a named AttributeName argument is
        /// not looked at.
        /// </summary>
        private static List<string> CONSTRAINED_KEYS = new List<string> { "constrained" };

        /// <summary>
        /// Returns the same node with its contents pruned, or null when the root itself is
        /// constrained. ArgumentException and MemberAccessException from GetValue/SetValue are
        /// wrapped; a BrIllegalFormatException raised for an array passes through as it is.
        /// </summary>
        public static T removeConstrainedNodes<T>(T node, List<string> constrainedValueList) where T : class
        {
            try
            {
                return doRemoveConstrainedNodes(node, constrainedValueList);
            }
            catch (ArgumentException e)
            {
                throw new BrIllegalFormatException(e);
            }
            catch (MemberAccessException e)
            {
                throw new BrIllegalFormatException(e);
            }
        }

        /// <summary>
        /// The order of checks matters: null, then arrays, then lists, then the node's own value. A
        /// list is never itself removed, only its items, and a constrained node returns null before
        /// its children are visited.
        /// </summary>
        private static T doRemoveConstrainedNodes<T>(T node, List<string> constrainedValueList) where T : class
        {
            if (node == null)
            {
                return node;
            }

            // Arrays have a fixed length, and Array's IList.Remove throws NotSupportedException,
            // so their items could not be removed in place.
            if (node.GetType().IsArray)
            {
                throw new BrIllegalFormatException("not supported type");
            }
            else if (node is IList)
            {
                removeHaveConstrainedCollection(node as IList, constrainedValueList);
                return node;
            }

            if (isConstrained(node, constrainedValueList))
            {
                return null;
            }

            // The property list spans the runtime type and every base type up to object.
            foreach (PropertyInfo property in getAllPropertyInfo(node))
            {
                // Any attribute from that namespace qualifies, XmlIgnore included, so properties
                // without such an attribute are never descended into.
                if (HasXmlAttribute(property))
                {
                    var children = property.GetValue(node);
                    if (children == null)
                    {
                        continue;
                    }

                    // Recursion only returns the same reference or null. For example, a child with
                    // constrained="A" and a value list of ["A"] comes back as null, and the
                    // property is then cleared.
                    var removed = doRemoveConstrainedNodes(children, constrainedValueList);
                    if (removed != children)
                    {
                        // 子要素そのものを削除対象として削除した場合は代入する。
                        property.SetValue(node, removed);
                    }
                }
            }

            return node;
        }

        private static PropertyInfo[] getAllPropertyInfo<T>(T node) where T : class
        {
            var fieldList = new List<PropertyInfo>();
            getAllPropertyInfo(fieldList, node.GetType());
            return fieldList.ToArray();
        }

        /// <summary>
        /// Recursion stops when BaseType is null, which is past System.Object.
        /// </summary>
        private static List<PropertyInfo> getAllPropertyInfo(List<PropertyInfo> fieldList, Type clazz)
        {
            if (clazz == null)
            {
                return fieldList;
            }

            var classPropertyInfoArray = clazz.GetRuntimeProperties();
            fieldList.AddRange(classPropertyInfoArray);
            getAllPropertyInfo(fieldList, clazz.GetTypeInfo().BaseType);

            return fieldList;
        }

        /// <summary>
        /// Removals are collected first and applied after the loop, because changing a list while
        /// enumerating it invalidates the enumerator. A null item also comes back as null from the
        /// worker, so null entries are removed as well. The returned count is the number of items
        /// that matched, duplicates included.
        /// </summary>
        private static int removeHaveConstrainedCollection(IList col, List<string> constrainedValueList)
        {
            var count = 0;
            var removeObjs = new List<object>();

            foreach (object obj in col)
            {
                var result = doRemoveConstrainedNodes(obj, constrainedValueList);
                if (result == null)
                {
                    removeObjs.Add(obj);
                    count++;
                }
                else if (result != obj)
                {
                    throw new BrIllegalFormatException("not supported type");
                }
            }

            foreach (var removeObj in removeObjs)
            {
                col.Remove(removeObj);
            }

            return count;
        }

        /// <summary>
        /// A null value list means nothing counts as constrained. Only string properties qualify,
        /// and a null or empty value never matches. For example, with ["A","B"], an object whose
        /// constrained property is "B" returns true.
        /// </summary>
        private static bool isConstrained(Object obj, List<string> constrainedValueList)
        {
            if (obj == null || constrainedValueList == null)
            {
                return false;
            }

            foreach (var property in obj.GetType().GetRuntimeProperties())
            {
                var attrInfo = GetSpecifiedAttributeData(property.CustomAttributes, typeof(XmlAttributeAttribute));
                if (attrInfo != null && IsMatchedAttribute(attrInfo.ConstructorArguments, CONSTRAINED_KEYS) && property.PropertyType.Equals(typeof(string)))
                {
                    var value = (string)property.GetValue(obj);

                    if (!string.IsNullOrEmpty(value) && constrainedValueList.Contains(value))
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Returns the first attribute whose type equals the given type exactly; a subclass of the
        /// attribute does not match.
        /// </summary>
        private static CustomAttributeData GetSpecifiedAttributeData(IEnumerable<CustomAttributeData> attrs, Type type)
        {
            CustomAttributeData ret = null;

            if (attrs != null)
            {
                foreach (CustomAttributeData attr in attrs)
                {
                    if (attr.AttributeType == type)
                    {
                        ret = attr;
                        break;
                    }
                }
            }

            return ret;
        }

        private static bool GetSpecifiedArgument(IList<CustomAttributeNamedArgument> args, string name, out CustomAttributeTypedArgument item)
        {
            foreach (CustomAttributeNamedArgument arg in args)
            {
                if (name.Equals(arg.MemberName))
                {
                    item = arg.TypedValue;
                    return true;
                }
            }
            item = new CustomAttributeTypedArgument();
            return false;
        }

        /// <summary>
        /// Non-string arguments are skipped, so an XmlAttribute given only a Type argument never
        /// matches.
        /// </summary>
        private static bool IsMatchedAttribute(IList<CustomAttributeTypedArgument> list, List<string> attrNames)
        {
            foreach (var element in list)
            {
                if (element.ArgumentType.Equals(typeof(string)))
                {
                    if (attrNames.Contains((string)element.Value))
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// The root starts with no inherited value.
        /// </summary>
        public static void updateChild(object obj)
        {
            updateChild(obj, null);
        }

        /// <summary>
        /// update runs before the children are walked, so each child receives this object's own
        /// value or, if it has none, the value this object inherited. For example, parent "X" →
        /// child "" becomes "X" → grandchild "Y" keeps "Y" → its empty child becomes "Y".
        /// </summary>
        private static void updateChild(object obj, string parentConstrainedMaybeNull)
        {
            if (obj == null)
            {
                return;
            }

            try
            {
                var updatedConstrainedMaybeNull = update(obj, parentConstrainedMaybeNull);

                foreach (PropertyInfo property in obj.GetType().GetRuntimeProperties())
                {
                    if (HasXmlAttribute(property))
                    {
                        var childMaybeNull = property.GetValue(obj);
                        if (childMaybeNull == null)
                        {
                            continue;
                        }

                        // Array and list elements are walked one by one with the same inherited
                        // value. Unlike the pruning pass, arrays are accepted here.
                        if (childMaybeNull.GetType().IsArray)
                        {
                            foreach (var child in childMaybeNull as Array)
                            {
                                updateChild(child, updatedConstrainedMaybeNull);
                            }
                        }
                        else if (childMaybeNull is IList)
                        {
                            foreach (object child in childMaybeNull as IList)
                            {
                                updateChild(child, updatedConstrainedMaybeNull);
                            }
                        }
                        else
                        {
                            updateChild(childMaybeNull, updatedConstrainedMaybeNull);
                        }
                    }
                }
            }
            catch (ArgumentException)
            {
                throw;
            }
            catch (MemberAccessException)
            {
                throw;
            }
        }

        private static bool HasXmlAttribute(PropertyInfo propertyInfo)
        {
            return propertyInfo.CustomAttributes.Any(customAttributeData => customAttributeData.AttributeType.Namespace == "System.Xml.Serialization");
        }

        /// <summary>
        /// Only the first matching constrained property is handled, because of the break. An empty
        /// value is overwritten with the inherited one, and a non-empty value becomes the value
        /// passed down.
        /// </summary>
        private static string update(object obj, string parentConstrainedMaybeNull)
        {
            if (obj == null)
            {
                return parentConstrainedMaybeNull;
            }

            var fields = getAllHierarchyDeclaredPropertyInfos(obj);
            var constrained = parentConstrainedMaybeNull;
            foreach (PropertyInfo property in fields)
            {
                var attrInfo = GetSpecifiedAttributeData(property.CustomAttributes, typeof(XmlAttributeAttribute));
                if (attrInfo != null && IsMatchedAttribute(attrInfo.ConstructorArguments, CONSTRAINED_KEYS) && property.PropertyType.Equals(typeof(string)))
                {
                    var value = (string)property.GetValue(obj);
                    if (string.IsNullOrEmpty(value))
                    {
                        // At the root the inherited value is null, so an empty string there is
                        // replaced by null.
                        property.SetValue(obj, constrained);
                    }
                    else
                    {
                        constrained = value;
                    }
                    break;
                }
            }

            return constrained;
        }

        /// <summary>
        /// Gathers properties the same way as getAllPropertyInfo: the runtime type, then each base
        /// type until BaseType is null.
        /// </summary>
        private static PropertyInfo[] getAllHierarchyDeclaredPropertyInfos(Object obj)
        {
            var fieldList = new List<PropertyInfo>();
            getAllHierarchyDeclaredPropertyInfos(fieldList, obj.GetType());
            return fieldList.ToArray();
        }

        private static void getAllHierarchyDeclaredPropertyInfos(List<PropertyInfo> list, Type clazz)
        {
            list.AddRange(clazz.GetRuntimeProperties());

            var info = clazz.GetTypeInfo();
            Type parentType = info.BaseType;
            if (parentType != null)
            {
                getAllHierarchyDeclaredPropertyInfos(list, parentType);
            }
        }
    }
}
