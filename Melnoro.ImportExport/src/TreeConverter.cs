/*
 * Converts an IObjectBase tree into a SmallObject tree that ProtoBuf can serialize, and stores or
 * loads that tree as a single-entry zip archive. Convert walks links recursively and shares two
 * caches across the walk. One is keyed by object Id, so an object reached by several links becomes
 * one node. The other is keyed by settings content through EqualityComparerObject, so equal
 * settings objects share a node. Properties and information-center links are filtered by a center
 * bit mask, and given a dictionary the result is wrapped under a controller root.
 * LoadFromArchiveFile reverses the archive step and also returns a CRC32 of the raw file bytes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Melnoro.ImportExport
{
  using Grid;
  using Grid.Logic;
  using Model.KP;
  using Model.KP.Channels;
  using ProtoBuf;
  using SharpCompress.Common;
  using SharpCompress.Readers;
  using SharpCompress.Readers.Tar;
  using SharpCompress.Readers.Zip;
  using SharpCompress.Writers;
  using SharpCompress.Writers.Tar;
  using Common.Maths;

  public static class TreeConverter 
  {
    #region class EqualityComparerObject : IEqualityComparer<IObjectBase>

    /// <summary>
    /// Two objects are equal when they are the same reference, or when both have the same
    /// definition ID, that ID is one of the four settings kinds, and that kind's listed properties
    /// match; GetHashCode mixes the definition hash with those same properties.
    /// </summary>
    private class EqualityComparerObject : IEqualityComparer<IObjectBase>
    {
      public bool Equals(IObjectBase x, IObjectBase y)
      {
        // Same reference is also the only way two objects outside the four settings kinds can
        // compare equal, since the default branch returns false.
        if (ReferenceEquals(x, y))
          return true;

        if (x.Definition.ID != y.Definition.ID)
          return false;

        switch ((ObjectConsts)x.Definition.ID)
        {
          // UniSettings compare center, operator access, address, group and all four thresholds.
          case ObjectConsts.UniSettings:
          {
            if (x.Get(PropertyType.idInfCenter, 0) != y.Get(PropertyType.idInfCenter, 0))
              return false;

            if (x.Get(PropertyType.idOperatorAccess, false) != y.Get(PropertyType.idOperatorAccess, false))
              return false;

            if (x.Get(PropertyType.IdInfObjAddress, 0) != y.Get(PropertyType.IdInfObjAddress, 0))
              return false;

            if (x.Get(PropertyType.idGroup, 0) != y.Get(PropertyType.idGroup, 0))
              return false;

            if (!this.EqualThresholds(x[PropertyType.uThresholdHH], y[PropertyType.uThresholdHH]))
              return false;
            if (!this.EqualThresholds(x[PropertyType.uThresholdH], y[PropertyType.uThresholdH]))
              return false;
            if (!this.EqualThresholds(x[PropertyType.uThresholdL], y[PropertyType.uThresholdL]))
              return false;
            if (!this.EqualThresholds(x[PropertyType.uThresholdLL], y[PropertyType.uThresholdLL]))
              return false;

            return true;
          }

          // MKIO settings compare center, operator access and address only, with no thresholds.
          case ObjectConsts.UniSettingsMKIO:
          {
            if (x.Get(PropertyType.idInfCenter, 0) != y.Get(PropertyType.idInfCenter, 0))
              return false;

            if (x.Get(PropertyType.idOperatorAccess, false) != y.Get(PropertyType.idOperatorAccess, false))
              return false;

            if (x.Get(PropertyType.IdInfObjAddress, 0) != y.Get(PropertyType.IdInfObjAddress, 0))
              return false;

            return true;
          }

          // ControllerSettings compare center, address, milLimitMI and the four thresholds, but
          // not operator access.
          case ObjectConsts.ControllerSettings:
          {
            if (x.Get(PropertyType.idInfCenter, 0) != y.Get(PropertyType.idInfCenter, 0))
              return false;

            if (x.Get(PropertyType.IdInfObjAddress, 0) != y.Get(PropertyType.IdInfObjAddress, 0))
              return false;

            if (x.Get(PropertyType.milLimitMI, 0.0) != y.Get(PropertyType.milLimitMI, 0.0))
              return false;

            if (!this.EqualThresholds(x[PropertyType.uThresholdHH], y[PropertyType.uThresholdHH]))
              return false;
            if (!this.EqualThresholds(x[PropertyType.uThresholdH], y[PropertyType.uThresholdH]))
              return false;
            if (!this.EqualThresholds(x[PropertyType.uThresholdL], y[PropertyType.uThresholdL]))
              return false;
            if (!this.EqualThresholds(x[PropertyType.uThresholdLL], y[PropertyType.uThresholdLL]))
              return false;

            return true;
          }

          case ObjectConsts.UniSettingsMKCP:
          {
            if (x.Get(PropertyType.idInfCenter, 0) != y.Get(PropertyType.idInfCenter, 0))
              return false;

            if (x.Get(PropertyType.IdInfObjAddress, 0) != y.Get(PropertyType.IdInfObjAddress, 0))
              return false;

            return true;
          }

          default:
            return false;
        }
      }

      /// <summary>
      /// Two unassigned thresholds are equal; in any other case the values read with Get(0.0) are
      /// compared.
      /// </summary>
      private bool EqualThresholds(IPropertyBase x, IPropertyBase y)
      {
        if (!x.Assigned && !y.Assigned)
          return true;

        return x.Get(0.0) == y.Get(0.0);
      }

      /// <summary>
      /// XORs the definition hash with hashes of the properties each kind compares, so objects
      /// differing only in properties that Equals ignores still share a bucket.
      /// </summary>
      public int GetHashCode(IObjectBase obj)
      {
        var type = obj.Definition.GetHashCode();

        switch ((ObjectConsts)obj.Definition.ID)
        {
          case ObjectConsts.ControllerSettings:
            return type ^
                   this.GetHashCode(obj[PropertyType.uThresholdHH]) ^
                   this.GetHashCode(obj[PropertyType.uThresholdH]) ^
                   this.GetHashCode(obj[PropertyType.uThresholdL]) ^
                   this.GetHashCode(obj[PropertyType.uThresholdLL]) ^
                   obj[PropertyType.IdInfObjAddress].Value.GetHashCode() ^
                   this.GetHashCode(obj[PropertyType.milLimitMI]) ^
                   obj[PropertyType.idInfCenter].Value.GetHashCode();

          case ObjectConsts.UniSettings:
            return type ^
                   this.GetHashCode(obj[PropertyType.uThresholdHH]) ^
                   this.GetHashCode(obj[PropertyType.uThresholdH]) ^
                   this.GetHashCode(obj[PropertyType.uThresholdL]) ^
                   this.GetHashCode(obj[PropertyType.uThresholdLL]) ^
                   obj[PropertyType.IdInfObjAddress].Value.GetHashCode() ^
                   this.GetHashCode(obj[PropertyType.idGroup]) ^
                   obj[PropertyType.idOperatorAccess].Value.GetHashCode() ^
                   obj[PropertyType.idInfCenter].Value.GetHashCode();

          case ObjectConsts.UniSettingsMKCP:
            return type ^
                   obj[PropertyType.IdInfObjAddress].Value.GetHashCode() ^
                   obj[PropertyType.idInfCenter].Value.GetHashCode();

          case ObjectConsts.UniSettingsMKIO:
            return type ^
                   obj[PropertyType.IdInfObjAddress].Value.GetHashCode() ^
                   obj[PropertyType.idOperatorAccess].Value.GetHashCode() ^
                   obj[PropertyType.idInfCenter].Value.GetHashCode();

          // Other kinds hash by definition alone, which is enough because Equals only matches them
          // by reference.
          default:
            return type;
        }
      }

      /// <summary>
      /// A null value contributes 0 to the combined hash.
      /// </summary>
      private int GetHashCode(IPropertyBase property)
      {
        return property.Value != null ? property.Value.GetHashCode() : 0;
      }
    }

    #endregion

    /// <summary>
    /// Written into the wrapped root as idTemplateFormatVersion.
    /// </summary>
    private const int VersionTree = 2;

    static TreeConverter()
    {
    }

    #region Protobuf

    /// <summary>
    /// Serializes the whole tree into memory, then writes it as one entry named fileName into a new
    /// LZMA zip at archiveName; File.Create replaces an existing file.
    /// </summary>
    public static void SaveToArchive(SmallObject root, string fileName, string archiveName)
    {
      using (var stream = new MemoryStream())
      {
        Serializer.Serialize(stream, root);
        // Rewinding is needed, since the writer reads from the current position and would
        // otherwise store an empty entry.
        stream.Seek(0, SeekOrigin.Begin);

        using (var fs = File.Create(archiveName))
        {
          using (var writer = WriterFactory.Open(fs, ArchiveType.Zip, new WriterOptions(CompressionType.LZMA)))
          {
            writer.Write(fileName, stream);
          }
        }
      }
    }
    public static SmallObject LoadFromArchiveFile(string fileName, out byte[] crc, bool forOPC)
    {
      SmallObject obj = null;
      crc = null;

      // The whole file is held in memory so the same bytes feed both the zip reader and the CRC.
      var fromFile = File.ReadAllBytes(fileName);
      if (fromFile == null)
        return obj;

      using (var memoryStream = new MemoryStream(fromFile))
      {
        using (var reader = ZipReader.Open(memoryStream))
        {
          // Only the first entry is read, matching the single entry SaveToArchive writes.
          reader.MoveToNextEntry();
          using (var stream = reader.OpenEntryStream())
          {
            // The entry is copied into a seekable memory stream and rewound before ProtoBuf reads
            // it.
            MemoryStream destination = new MemoryStream();
            stream.CopyTo(destination);
            destination.Seek(0, SeekOrigin.Begin);

            obj = Serializer.Deserialize<SmallObject>(destination).GetController();
            if (forOPC)
            {
              // Turns address values stored negated by GetProperty back into positive numbers for
              // OPC use.
              AbsAddressProperties(obj.Links);
            }
          }
        }
        // CRC32 is taken over the compressed archive bytes, not the decompressed tree, and
        // BitConverter orders the bytes by machine endianness.
        crc = BitConverter.GetBytes(Force.Crc32.Crc32Algorithm.Compute(fromFile));
      }

      return obj;
    }
    #endregion

    #region Convert Number2Name
    /// <summary>
    /// maskCenters enables information centers by bit, where bit i stands for center number i+1.
    /// The caches are created per call, so nodes are shared only within one conversion. forXML
    /// false negates default-valued calculated addresses.
    /// </summary>
    public static SmallObject Convert(IObjectBase @object, int maskCenters, bool forXML = true, IDictionary dic = null)
    {
      var cache = new Dictionary<int, SmallObject>();
      var usts = new Dictionary<IObjectBase, SmallObject>(new EqualityComparerObject());

      var res = Convert(@object, maskCenters, cache, usts, forXML);
      if (dic == null)
      {
        return res;
      }

      // Definition ID -1 is used as the controller; its idTemplateRoot default and VersionTree
      // become the root's only properties, and the converted tree hangs under one TREE link.
      var controller = dic.GetObjectByID(-1);
      var defProp = controller.GetProperty(PropertyType.idTemplateRoot);

      var templateProp = new SmallProperty {Type = defProp.Type};
      templateProp.SetValue(defProp.DefaultValue);

      var verProp = new SmallProperty {Type = PropertyType.idTemplateFormatVersion};
      verProp.SetValue(VersionTree);

      return new SmallObject
      {
        DefinitionId = controller.ID,
        Properties = new List<SmallProperty>
        {
          templateProp,
          verProp
        },
        Links = new List<SmallLink>
        {
          new SmallLink
          {
            To = res,
            Type = Relation.TREE
          }
        }
      };
    }

    /// <summary>
    /// Recursively replaces every address-with-default property value by its absolute value; a node
    /// shared by several links is visited once per link, which is harmless because Abs gives the
    /// same result again.
    /// </summary>
    private static void AbsAddressProperties(IEnumerable<SmallLink> links)
    {
      if (links == null) return;

      foreach (var link in links)
      {
        if (link.To.Properties != null)
        {
          foreach (var property in link.To.Properties)
          {
            if (property.Type.IsAddressWithDefValue())
            {
              property.SetValue(Math.Abs(property.GetValue<int>(0)));
            }
          }
        }
        AbsAddressProperties(link.To.Links);
      }
    }

    /// <summary>
    /// Only these four property types are copied from a ChannelIUAscue child onto its parent's
    /// node.
    /// </summary>
    private static bool IsASCUESetting(this IPropertyBase property)
    {
      return property.IsType(PropertyType.idAutoKey) || property.IsType(PropertyType.idIvIntervalQueryAscue) ||
             property.IsType(PropertyType.idCanalComIed) || property.IsType(PropertyType.idIntervalQueryAscue);

    }
    private static SmallObject Convert(
      IObjectBase @object, 
      int maskCenters, 
      Dictionary<int, SmallObject> cache,
      Dictionary<IObjectBase, SmallObject> ustCache,
      bool forXml)
    {
      SmallObject sObject;
      // An object already converted returns its existing node, so shared objects map to one
      // SmallObject.
      if (cache.TryGetValue(@object.Id, out sObject))
        return sObject;

      // A settings object equal in content to an earlier one reuses that node even when its Id
      // differs.
      if (IsCentersSets(@object) && ustCache.TryGetValue(@object, out sObject))
        return sObject;

      var csv = @object.Get(PropertyType.idTemplateCSVId, string.Empty).ToUpper();
      var flag = @object.Get(PropertyType.idFlags, -1);

      if (flag >= 0)
      {
        // Narrows the mask for this object and all its descendants: mask 0b1011 with flag 0b0110
        // gives 0b0010; a missing flag reads as -1 and leaves the mask unchanged.
        maskCenters &= flag;
      }

      var ascueSetting = @object.Child(o => o.Definition.ID == (int) ObjectConsts.ChannelIUAscue);

      sObject = new SmallObject
      {
        DefinitionId = @object.Definition.ID,
        Properties = @object.Properties.Where(p => IsAllowProperty(p, maskCenters)).Select(p => GetProperty(p, forXml)).ToList()
      };

      // For IU channels tagged LEC_SUP, idCanalComIed is overwritten with ShiftComIDOnLan of the
      // linked device's idComIDSet, but only when that port is above 0.
      if (@object.IsChannelIU() && @object.CheckTag(TagID.LEC_SUP))
      {
        var commProp = sObject[PropertyType.idCanalComIed];
        var device = @object.Parent();
        int portDevice;
        // IsIuDevice replaces device with the Device linked from the parent IU device.
        if (commProp != null && IsIuDevice(device, out device))
        {
          portDevice = device.Get(PropertyType.idComIDSet, -1);
          if (portDevice > 0)
            commProp.SetValue(ExtensionChannel.ShiftComIDOnLan(portDevice));
        }
      }

      if (ascueSetting != null)
      {
        // ASCUE properties are appended after the channel's own without checking for types already
        // present.
        sObject.Properties.AddRange(ascueSetting.Properties.Where(p => p.IsASCUESetting()).Select(p => GetProperty(p, forXml)));
      }

      if (!string.IsNullOrWhiteSpace(csv))
      {
       sObject.TemplateCsv = csv;
      }

      // The node is cached before its links are converted, so a link leading back to this object
      // returns this node instead of recursing again.
      cache[@object.Id] = sObject;

      if (IsCentersSets(@object))
      {
        ustCache[@object] = sObject;
      }

      // With TemplateWithName, the cleaned object name overwrites the first copied
      // idTemplateObjectName property or is added as a new one.
      if (@object.CheckTag(TagID.TemplateWithName))
      {
        var prop = sObject.Properties.Where(p => p.Type == PropertyType.idTemplateObjectName);
        if (prop.Count() > 0)
        {
          prop.First().SetValue(FixName(@object.Name));
        }
        else
        {
          sObject.Properties.Add(SetValue(new SmallProperty
          {
            Type = PropertyType.idTemplateObjectName
          }, FixName(@object.Name)));
        }
      }

      // Links to collected information centers not enabled in the mask are dropped; every other
      // target is converted recursively with the narrowed mask.
      sObject.Links = @object.Links
        .Where(l => IsAllowObject(l, maskCenters))
        .Select(l => new SmallLink
        {
          Type = l.Relation,
          K = l.K,
          To = Convert(l.To, maskCenters, cache, ustCache, forXml)
        }).ToList();


      return sObject;
    }

    /// <summary>
    /// Only a DeviceIO of subtype DeviceIO_10_10_IU qualifies, and device becomes its first linked
    /// Device tagged T_SHIU; otherwise device is null and the result false.
    /// </summary>
    private static bool IsIuDevice(IObjectBase @object, out IObjectBase device)
    {
      device = null;
      if (@object?.Definition?.Type != ObjectType.DeviceIO)
        return false;
      if (@object?.Definition?.SubType?.ID != ObjectSubtype.DeviceIO_10_10_IU)
        return false;

      device = GetDevice(@object);
      return device != null;
    }

    private static IObjectBase GetDevice(IObjectBase @object)
    {
      if (@object == null || @object.Links.IsNullOrEmpty())
        return null;

      foreach (var link in @object.Links)
      {
        if (link != null)
          if (link.To?.Definition?.Type == ObjectType.Device && link.To.Definition.CheckTag(TagID.T_SHIU))
          {
            return link.To;
          }
      }
      return null;
    }

    /// <summary>
    /// Keeps the text before the first '#' with trailing spaces trimmed: "Pump 3 # spare" becomes
    /// "Pump 3", and "#x" becomes an empty string.
    /// </summary>
    private static string FixName(string p)
    {
      if (p.Contains('#'))
        return p.Split('#').First().TrimEnd();
      else
        return p;
    }

    private static bool IsCentersSets(IObjectBase @object)
    {
      return @object.Definition.ID == (int) ObjectConsts.ControllerSettings ||
             @object.Definition.ID == (int) ObjectConsts.UniSettingsMKCP ||
             @object.Definition.ID == (int) ObjectConsts.UniSettings ||
             @object.Definition.ID == (int) ObjectConsts.UniSettingsMKIO;
    }

    /// <summary>
    /// Only collected information centers are filtered: center number 3 becomes index 2, so mask
    /// 0b0100 keeps it. Number 0 stays 0 and tests bit 0 like number 1. Mask 0 drops every center,
    /// and all other links are kept.
    /// </summary>
    private static bool IsAllowObject(ILinkBase link, int maskCenters)
    {
      var obj = link.To;
      var add = true;
      if (obj.CheckTag(TagID.Collection) && obj.Definition.Type == ObjectType.InformationCenter)
      {
        if (maskCenters == 0)
        {
          add = false;
        }
        else
        {
          var iEC = obj.GetNumber(1);
          if (iEC > 0) iEC--;
          if (!BitOperations.GetBitValueByIndex(maskCenters, iEC))
          {
            add = false;
          }
        }
      }
      return add;
    }

    /// <summary>
    /// Unassigned properties are always dropped. A center address property uses its type value
    /// minus 22 as the bit index, so type value 24 tests bit 2, and mask 0 drops all of them.
    /// </summary>
    private static bool IsAllowProperty(IPropertyBase property, int maskCenters)
    {
      var add = property.Assigned;
      if (add && property.Definition.IsAddressObjInfCenters())
      {
        if (maskCenters==0)
        {
          add = false;
        }
        else
        {
          var iEC = (int) property.Definition.Type - 22;
          if (!BitOperations.GetBitValueByIndex(maskCenters, iEC)) add = false;
        }
      }
      return add;
    }

    private static SmallProperty SetValue(SmallProperty propInfo, object value)
    {
      propInfo.SetValue(value);
      return propInfo;
    }

    /// <summary>
    /// When forXml is false, a CalculatedAddressProperty still at its default is stored negated: a
    /// default of 5 is written as -5. AbsAddressProperties undoes this for OPC loads.
    /// </summary>
    private static SmallProperty GetProperty(IPropertyBase property, bool forXml)
    {
      var res = new SmallProperty { Type = property.Definition.Type };
      var val = property.Value;
      if (!forXml)
      {
        if (property.Definition.IsAddressWithDefValue())
        {
          var calculatedAddressProperty = property as CalculatedAddressProperty;
          if (calculatedAddressProperty != null && calculatedAddressProperty.IsDefaultValue())
            val = -System.Convert.ToInt32(val);
        }
      }
      // Unassigned properties reach this line only through the ASCUE copy, since IsAllowProperty
      // already drops them elsewhere; they are stored as null.
      res.SetValue(!property.Assigned ? null : val);
      return res;
    }

    #endregion
  }
}
