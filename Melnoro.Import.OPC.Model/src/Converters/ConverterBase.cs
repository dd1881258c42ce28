/*
 * Builds OPC objects for import from definitions in the plugins dictionary, then attaches
 * properties to them, each tagged with an import action. CreateObject resolves a definition by
 * type and user ID, picks the number and name, and seeds every required property with its default.
 * Converters then call the helpers to add properties taken from source objects, formatted bit
 * masks, yes/no texts or defaults. Every helper ends in AddProperty with an explicit value, which
 * checks the dictionary and the object's definition before appending an OpcProperty. Nothing here
 * de-duplicates by ID, so the order of calls decides which entries an object carries.
 */
using System;
using System.Linq;
using System.Text;
using Grid;
using OPCBase;
using OPCBase.Extentions;
using Melnoro.Common.Maths;
using Melnoro.ImportExport;
using IDictionary = Grid.IDictionary;
using ObjectType = OPCBase.ObjectType;
using PropertyType = OPCBase.PropertyType;
using PropertyValueType = OPCBase.PropertyValueType;

namespace Melnoro.Import.OPC.Model.Converters
{
    /// <summary>
    /// Subclasses share one dictionary for all definition lookups, so objects and properties they
    /// create come from the same plugin definitions.
    /// </summary>
    internal abstract class ConverterBase
    {
        /// <summary>
        /// Guaranteed non-null by the constructor; only its PluginsDictionary is used here, for
        /// object definitions by type and property definitions by ID.
        /// </summary>
        protected readonly IDictionary Dictionary;

        protected readonly bool Scada;

        /// <summary>
        /// Format arguments are the requested object type ({0}) and user ID ({1}); both
        /// CreateObject overloads use it when no definition is found.
        /// </summary>
        protected const string NotFoundedOpcDefinitionMsg = "Не найден требуемый тип объекта в справочнике OPC: {0} - {1}";
        protected const string ServerObjectIsNotFoundedMsg = "Не найден объект сервера с номером {0}";


        public const short AutoDetectObjectNumber = -1;

        /// <summary>
        /// A null dictionary fails at once with ArgumentNullException instead of later inside
        /// CreateObject or AddProperty.
        /// </summary>
        protected ConverterBase(IDictionary dictionary, bool scada)
        {
            if (dictionary == null) throw new ArgumentNullException("dictionary");

            Dictionary = dictionary;
            Scada = scada;
        }

        /// <summary>
        /// Throws InvalidOperationException when the dictionary has no definition for the type and
        /// user ID pair. The returned object already holds every required property as an Add entry,
        /// so later calls append to that set.
        /// </summary>
        protected OpcObject CreateObject(ObjectType type, short userId, short number = AutoDetectObjectNumber)
        {
            var definition = Dictionary.PluginsDictionary.GetObjectByType(type, userId);
            if (definition == null)
            {
                throw new InvalidOperationException(string.Format(NotFoundedOpcDefinitionMsg, type, userId));
            }

            // A negative number (AutoDetectObjectNumber is -1) means the definition's MinNum is
            // used.
            if (number < 0)
            {
                number = (short)definition.MinNum;
            }

            // A type allowing only one number keeps its print name. Otherwise the number is
            // appended with two digits, for example "TS_03" for number 3.
            var name = definition.MaxNum == definition.MinNum
                ? definition.PrintName
                : string.Format("{0}_{1:D2}", definition.PrintName, number);
            var rv = new OpcObject(definition, name, number);

            // Required properties are added only after the object exists, because AddProperty
            // validates against the object's definition.
            AddRequiredProperties(rv);

            return rv;
        }

        /// <summary>
        /// Unlike the other overload, the number and name are stored exactly as given: a negative
        /// number is not replaced by MinNum and no suffix is added.
        /// </summary>
        protected OpcObject CreateObject(ObjectType type, short userId, short number, string name)
        {
            var definition = Dictionary.PluginsDictionary.GetObjectByType(type, userId);
            if (definition == null)
            {
                throw new InvalidOperationException(string.Format(NotFoundedOpcDefinitionMsg, type, userId));
            }

            var rv = new OpcObject(definition, name, number);

            AddRequiredProperties(rv);

            return rv;
        }

        /// <summary>
        /// Groups are listed zero-based, so mask 5 (bits 0 and 2) gives "0,2".
        /// </summary>
        protected string MaskGroupToOpcString(uint mask)
        {
            return MaskToOpcString(mask, 0);
        }

        /// <summary>
        /// Each set bit i is listed as i + offset, separated by commas. For example, mask 0b1010
        /// gives "2,4" with offset 1 and "1,3" with offset 0. A zero mask gives "0".
        /// </summary>
        protected string MaskToOpcString(uint mask, int offset = 1)
        {
            if (mask == 0) return "0";

            var st = new StringBuilder();

            // All 32 bits are checked from low to high, so the list is always ascending; for
            // example 0x80000001 with offset 1 gives "1,32".
            for (var i = 0; i < 32; i++)
            {
                if (!mask.GetBitValueByIndex(i)) continue;
                if (st.Length != 0)
                    st.Append(',');
                st.Append(i + offset);
            }

            return st.ToString();
        }

        /// <summary>
        /// With no source text, both texts are added from their dictionary defaults with Add;
        /// otherwise the parts are added with Replace.
        /// </summary>
        protected void AddPropertyTextYesNo(OpcObject @object, SmallObject source)
        {
            var textYesNo = source.Get(Grid.PropertyType.PK_TEXT_YES_NO, string.Empty);
            if (string.IsNullOrWhiteSpace(textYesNo))
            {
                AddProperty(@object, PropertyType.PK_YES_TEXT, ImportAction.Add);
                AddProperty(@object, PropertyType.PK_NO_TEXT, ImportAction.Add);
            }
            else
            {
                // The text is "yes|no". A missing no-part falls back to the default property,
                // marked Add.
                var opcArray = textYesNo.Split('|');
                // Split always returns at least one element, so index 0 exists. Parts after the
                // second are ignored; "On|Off|X" gives yes "On" and no "Off".
                AddProperty(@object, opcArray[0], PropertyType.PK_YES_TEXT);
                if (opcArray.Count() > 1)
                {
                    AddProperty(@object, opcArray[1], PropertyType.PK_NO_TEXT);
                }
                else
                {
                    AddProperty(@object, PropertyType.PK_NO_TEXT, ImportAction.Add);
                }
            }
        }

        protected void AddPropertyMaskGroup(OpcObject input, SmallObject srcInput)
        {
            // A missing PK_GROUP_CONV reads as 0 and therefore becomes "0".
            AddProperty(input, MaskGroupToOpcString(srcInput.Get(Grid.PropertyType.PK_GROUP_CONV, 0U)), PropertyType.PK_ADD_MASK_GR);
        }

        protected void AddPropertyMaskCenters(OpcObject input, SmallObject srcInput)
        {
            // Centers use offset 1, so mask 3 gives "1,2".
            AddProperty(input, MaskToOpcString(srcInput.Get(Grid.PropertyType.PK_CENTER_CONV, 0U)), PropertyType.PK_ADD_MASK_CENTER);
        }

        protected void AddPropertyMeasureUnit(OpcObject input, SmallObject srcInput)
        {
            // The measurement symbol is written into C101_COEFFICIENT, with the same empty-text
            // handling as the description.
            AddPropertyStringEmpty(input, srcInput, Grid.PropertyType.PK_MEASUREMENT_SYMBOL, PropertyType.C101_COEFFICIENT);
        }

        protected void AddPropertyDescription(OpcObject @object, SmallObject source)
        {
            AddPropertyStringEmpty(@object, source, Grid.PropertyType.PK_DESCRIPTION, PropertyType.PK_COMMENT);
        }

        protected void AddPropertyStringEmpty(OpcObject @object, SmallObject source, Grid.PropertyType propertyType, PropertyType opcType)
        {
            var value = source.Get(propertyType, string.Empty);
            if (string.IsNullOrWhiteSpace(value))
            {
                // Empty or whitespace source text is added as an empty string with Add. It
                // therefore fills in a value only where the server has none and never overwrites
                // one.
                AddProperty(@object, string.Empty, opcType, ImportAction.Add);
            }
            else
            {
                // Non-blank text is added untrimmed with the default Replace action.
                AddProperty(@object, value, opcType);
            }
        }

        /// <summary>
        /// Every property-adding path ends here. An unknown property ID throws, and so does a
        /// non-None action for a property outside the object's definition. A new entry is appended
        /// even when one with the same ID exists.
        /// </summary>
        protected void AddProperty(OpcObject @object, object value, PropertyType propertyType, ImportAction action = ImportAction.Replace)
        {
            var property = Dictionary.PluginsDictionary.GetPropertyByID((int)propertyType);
            if (property == null)
            {
                throw new InvalidOperationException(string.Format("Не найдено определение свойства {0}", propertyType));
            }

            // Properties with action None may be attached even if the object's definition lacks
            // them, because they only mirror existing values.
            if (action != ImportAction.None && !@object.Definition.Properties.Contains(property))
            {
                throw new InvalidOperationException(string.Format("Объект {0} ({1}) не содержит свойства {2}", 
                    @object.Definition.Name, @object.Definition.UserID,
                    property.Name));
            }

            @object.Add(new OpcProperty(property, value, action));
        }

        /// <summary>
        /// A null source property is ignored. Otherwise the raw value is used, but enum-linked
        /// definitions get the mapped OPC value, and integer definitions get the text parsed into
        /// the matching CLR type.
        /// </summary>
        protected void AddProperty(OpcObject @object, PropertyType propertyType, SmallProperty property,
            ImportAction action = ImportAction.Replace)
        {
            if (property == null) return;

            object value = property.GetRawValue();

            // Action None skips the definition lookup and the typing, and stores the raw value as
            // is.
            if (action == ImportAction.None)
            {
                AddProperty(@object, value, propertyType, action);
                return;
            }

            // Lookup is by ID, not by object identity as in the core overload, and only the first
            // match is used.
            var properties = @object.Definition.Properties.Where(p => p.ID == (int) propertyType);

            // A property the object's definition does not declare is skipped rather than treated
            // as an error.
            if (properties.IsNullOrEmpty()) return;

            var propertyDefinition = properties.First();

            // The source value is matched against the enum's Value strings, and the corresponding
            // OPCValue is stored instead.
            if (propertyDefinition.LinkedWithEnum())
            {
                string srcVal;

                if (property.BoolValue.HasValue)
                {
                    // A boolean source is mapped to "1" or "0" before the enum lookup. First
                    // throws if no enum entry has that value.
                    srcVal = property.BoolValue.Value ? "1" : "0";
                }
                else
                {
                    // A non-boolean source is compared as its string value, with empty text when
                    // none is set.
                    srcVal = property.GetValue(string.Empty);
                }

                // Для Enum'a выбираем именно OPC-значение, а не десериализованный boolean
                var opcValue = propertyDefinition.ValueEnum.Values.First(e => e.Value == srcVal).OPCValue;
                AddProperty(@object, opcValue, propertyType, action);
                return;
            }

            // Text that fails to parse into the definition's integer type is replaced by the
            // definition default. For example, "300" for BYTE falls back to the default.
            if (!string.IsNullOrWhiteSpace(property.StringValue))
            {
                // The type checks are independent ifs, at most one of which matches. For any other
                // value type, or when StringValue is blank, value stays the raw value. For UI2, "
                // 42 " trims and parses to ushort 42, while "-1" fails and gives the definition
                // default.
                if (propertyDefinition.ValueType == PropertyValueType.UI1)
                {
                    byte typedValue;
                    if (byte.TryParse(property.StringValue.Trim(), out typedValue))
                    {
                        value = typedValue;
                    }
                    else
                    {
                        value = propertyDefinition.DefaultValue;
                    }
                }

                if (propertyDefinition.ValueType == PropertyValueType.UI2)
                {
                    ushort typedValue;
                    if (ushort.TryParse(property.StringValue.Trim(), out typedValue))
                    {
                        value = typedValue;
                    }
                    else
                    {
                        value = propertyDefinition.DefaultValue;
                    }
                }

                if (propertyDefinition.ValueType == PropertyValueType.UI4)
                {
                    uint typedValue;
                    if (uint.TryParse(property.StringValue.Trim(), out typedValue))
                    {
                        value = typedValue;
                    }
                    else
                    {
                        value = propertyDefinition.DefaultValue;
                    }
                }

                if (propertyDefinition.ValueType == PropertyValueType.I1)
                {
                    sbyte typedValue;
                    if (sbyte.TryParse(property.StringValue.Trim(), out typedValue))
                    {
                        value = typedValue;
                    }
                    else
                    {
                        value = propertyDefinition.DefaultValue;
                    }
                }

                if (propertyDefinition.ValueType == PropertyValueType.I2)
                {
                    short typedValue;
                    if (short.TryParse(property.StringValue.Trim(), out typedValue))
                    {
                        value = typedValue;
                    }
                    else
                    {
                        value = propertyDefinition.DefaultValue;
                    }
                }

                if (propertyDefinition.ValueType == PropertyValueType.I4)
                {
                    int typedValue;
                    if (int.TryParse(property.StringValue.Trim(), out typedValue))
                    {
                        value = typedValue;
                    }
                    else
                    {
                        value = propertyDefinition.DefaultValue;
                    }
                }
            }
            // The value passed on is typed, defaulted or raw, depending on the branch taken above.
            AddProperty(@object, value, propertyType, action);
        }

        /// <summary>
        /// Unlike the value overloads, this one defaults to Add. It stores the dictionary
        /// property's DefaultValue, so a definition default fills the slot only when no other value
        /// is given.
        /// </summary>
        protected void AddProperty(OpcObject @object, PropertyType propertyType, ImportAction action = ImportAction.Add)
        {
            var property = Dictionary.PluginsDictionary.GetPropertyByID((int)propertyType);
            if (property == null)
            {
                throw new InvalidOperationException(string.Format("Не найдено определение свойства {0}", propertyType));
            }
            if (action != ImportAction.None && !@object.Definition.Properties.Contains(property))
            {
                throw new InvalidOperationException(string.Format("Объект {0} ({1}) не содержит свойства {2}", 
                    @object.Definition.Name, @object.Definition.UserID,
                    property.Name));
            }
            @object.Add(new OpcProperty(property, property.DefaultValue, action));
        }

        /// <summary>
        /// A null definition is ignored. For an enum, the entry whose Value equals the default's
        /// string is found and its OPCValue stored; First throws if no entry matches. For other
        /// types, the default is stored as is.
        /// </summary>
        protected void AddProperty(OpcObject @object, PropertyType propertyType, Grid.IPropertyDefinition propertyDefinition, 
            ImportAction action = ImportAction.Replace)
        {
            if (propertyDefinition == null) return;

            if (propertyDefinition.LinkedWithEnum())
            {
                var value = propertyDefinition.ValueEnum.Values
                    .First(e => e.Value == propertyDefinition.DefaultValue.ToString()).OPCValue;
                AddProperty(@object, value, propertyType, action);
            }
            else
            {
                AddProperty(@object, propertyDefinition.DefaultValue, propertyType, action);
            }
        }

        /// <summary>
        /// The IfExists variants silently skip a property the object's definition lacks, where
        /// AddProperty would throw. Presence is tested by ID.
        /// </summary>
        protected void AddPropertyIfExists(OpcObject @object, object value, PropertyType propertyType, ImportAction action = ImportAction.Replace)
        {
            // Only non-None actions are filtered against the definition. None passes through to
            // AddProperty, which also allows it.
            if (action != ImportAction.None && !@object.Definition.Properties.Any(p => p.ID == (int)propertyType)) return;

            AddProperty(@object, value, propertyType, action);
        }

        /// <summary>
        /// Same skip rule as above, then the SmallProperty conversion path.
        /// </summary>
        protected void AddPropertyIfExists(OpcObject @object, PropertyType propertyType, SmallProperty property, ImportAction action = ImportAction.Replace)
        {
            if (action != ImportAction.None && !@object.Definition.Properties.Any(p => p.ID == (int)propertyType)) return;

            AddProperty(@object, propertyType, property, action);
        }

        /// <summary>
        /// Same skip rule, then the default-value path with Add as the default action.
        /// </summary>
        protected void AddPropertyIfExists(OpcObject @object, PropertyType propertyType, ImportAction action = ImportAction.Add)
        {
            if (action != ImportAction.None && !@object.Definition.Properties.Any(p => p.ID == (int)propertyType)) return;

            AddProperty(@object, propertyType, action);
        }

        /// <summary>
        /// Called by both CreateObject overloads right after construction, so each new object
        /// starts with all required properties at their defaults.
        /// </summary>
        protected void AddRequiredProperties(OpcObject instance)
        {
            foreach (var propertyDefinition in instance.Definition.Properties.Where(p => p.Required))
            {
                // Required properties start as Add with their defaults. Later AddProperty calls
                // for the same ID add another entry rather than replacing this one.
                AddProperty(instance, propertyDefinition.DefaultValue, (PropertyType)propertyDefinition.ID, ImportAction.Add);
            }
        }
    }
}
