using System;
using System.Collections.Generic;
using System.Linq;
using Grid;
using NLog;
using Melnoro.IKPBasis;
using Melnoro.IKPBasis.ASUTP;
using Melnoro.IKPBasis.CEE;
using Melnoro.IKPBasis.KP;
using Melnoro.Model.KP;
using Melnoro.Model.KP.Task;

namespace Melnoro.Logic.KP
{
  /// <summary> Работа с шаблонами приборов УЧЕТА ЭЭ и Измерительных крейтов </summary>
  public static class TemplatesDevice
  {
    /// <summary> Создать экземпляр Model.AgentDevice с важным для шаблона свойством TemplateDevice </summary>
    public static AgentDevice CreateTemplateDevice(Controller kp, InfoDevice device, bool uchet)
    {
      /// <summary> Удалить агент, если он создан по НЕ соответствующему шаблону </summary>
      AgentDevice RemoveIncompatableAgent(AgentDevice agentDevice)
      {
        // A meter agent whose template no longer matches the device's CSV template is removed, and
        // null is returned so the lookup continues to the next source.
        if (agentDevice?.Device is Meter meter && !meter.IsTemplateIu(device.TemplateCsv))
        {
          agentDevice.Remove();
          return null;
        }
        return agentDevice;
      }

      /// <summary> Найти существующий Agent </summary>
      var agent = RemoveIncompatableAgent(device.Agent);
      /// <summary> Найти существующий meter с шаблоном </summary>
      if (agent == null && device.Ied != null)
        agent = RemoveIncompatableAgent(kp.IU.MeterByTemplateCsvAndIdIed(device.TemplateCsv, device.Ied.ID_IED));
      // This is reached only when neither the device's own agent nor a meter found by its IED
      // identifier survived the template check.
      if (agent == null && device.Cee != null)
        agent = RemoveIncompatableAgent(kp.Accounting.MeterByTemplateCsvAndIdCee(device.TemplateCsv, device.Cee.ID_CEE, device.Cee.TypeCEE, device.Cee.SubTypeCEE));

      // An existing compatible agent is always reused, so nothing new is created for it.
      if (agent != null) return agent;

      // Определить agent по имеющемуся шаблону
      agent = kp.IU.AddMeterByTemplateDevice(device.TemplateDevice, device.Cee != null, KP_Interface.RS485_1);
      // When a template object already exists, it is used before any CSV-based creation; the
      // interface is always Serial1 here.
      if (agent != null) return agent;

      // создать по шаблону csv
      if (uchet)
        agent = kp.Accounting.CreateMeterByTemplateCsv(device.TemplateCsv, true);
      else
        agent = kp.IU.CreateMeterByTemplateCsv(device.TemplateCsv, false);

      // This may be null when no meter can be built from the CSV template.
      return agent;
    }

    /// <summary> Объединить одинаковые этроства ucLib.ASUTP.Types.Meter,  ucLib.Types.InfoDevice
    ///           получаются из разных источников сейчас: из БД -> ucLib.ASUTP.Types.Meter, из csv -> ucLib.Types.InfoDevice </summary>
    public static IList<InfoDeviceBase> MergeBaseDevices(IEnumerable<InfoIED> iedDevices, IEnumerable<InfoCEE> ceeDevices)
    {
      var result = new List<InfoDeviceBase>(); // Результат действия
      List<InfoCEE> cees = ceeDevices.ToList();
      List<InfoIED> ieds = iedDevices.ToList();
      List<InfoIED> willMoveIeds = new List<InfoIED>();
      List<InfoCEE> willMoveCees = new List<InfoCEE>();
      // The loop walks a copy because matched IEDs are removed from ieds while it runs.
      foreach (var ied in ieds.ToArray())
      {
        // Candidates are read from the original ceeDevices, so a CEE already paired with an
        // earlier IED can be matched again.
        var cee = ceeDevices.Where(c => c.ID_IED == ied.ID_IED);
        if (cee == null || !cee.Any()) continue; // Не найден соответствующий CEE 
        // A pair is accepted when the CSV templates are equal or declared compatible; the first
        // compatible CEE wins.
        var goodCee = cee.Where(f =>  ied.TemplateCsv == f.TemplateCsv || ied.TemplateCsv.CompatibleTemplateCsv(f.TemplateCsv));        
        if (goodCee == null || !goodCee.Any())
        {
          // A CEE that references this IED but has an incompatible template loses its link (ID_IED
          // = 0), so it ends up as a standalone device.
          foreach (var i in cee)
            i.ID_IED = 0;
          continue;
        }
        var sCee = goodCee.FirstOrDefault();
        willMoveIeds.Add(ied);
        ieds.Remove(ied);
        willMoveCees.Add(sCee);
        cees.Remove(sCee);
      }
      foreach (var ied in ieds)
      {
        InfoDeviceBase element = new InfoDeviceBase() { Ied = ied };
        result.Add(element);
      } 

      // The partner is looked up again by ID_IED; if two IEDs share an ID, both get the first CEE
      // with that ID.
      foreach (var ied in willMoveIeds)
      {
        InfoDeviceBase element = new InfoDeviceBase()
        {
          Ied = ied,
          Cee = willMoveCees.FirstOrDefault(cee => cee.ID_IED == ied.ID_IED)
        };
        result.Add(element);
      }

      // An unpaired CEE naming the IED of a pair is unlinked; one naming no IED keeps its IED id (cnt.cfg
      // carries it for a meter only in the accounting task). Result order is: lone IEDs, then pairs, then
      // lone CEEs.
      foreach (var cee in cees)
      {
        if (willMoveIeds.Any(ied => ied.ID_IED == cee.ID_IED))
          cee.ID_IED = 0;
        InfoDeviceBase element = new InfoDeviceBase() { Cee = cee };
        result.Add(element);
      }
      return result;
    }



    /// <summary>
    /// Найти и связать шабланны для приборов для последующей обработки 
    /// </summary>
    /// <param name="devices"> Перечень приборов </param>
    public static void UpdateTemplateDevice(IEnumerable<InfoDevice> devices)
    {
      var templates = ExtensionsModel.AddressSpace().TemplatesMeters(true).ToArray();
      // Lookups are cached per (template, type, modification), so devices with the same key share
      // one template object, and a null result is cached too.
      Dictionary<Tuple<string, TypeIU, int>, IObjectBase> templatesIu = new Dictionary<Tuple<string, TypeIU, int>, IObjectBase>(); // Новый Meter    
      Dictionary<Tuple<string, TypeCEE, int>, IObjectBase> templatesCee = new Dictionary<Tuple<string, TypeCEE, int>, IObjectBase>(); // Новый Meter    
      Dictionary<Tuple<string, TypeIU, int>, IObjectBase> templatesIuCee = new Dictionary<Tuple<string, TypeIU, int>, IObjectBase>();
      foreach (var device in devices)
      {        
        // Создание объектов для типов ФЦ и ИУ
        if (device.IsOnlyTemplateIU)
        {
          var keyTuple = new Tuple<string, TypeIU, int>(device.Ied.TemplateCsv, device.Ied.DevType, device.Ied.DevMod);
          if (!templatesIu.TryGetValue(keyTuple, out var template))
          {
            // Fallback order: exact match by CSV and type, then the CSV name derived from the type
            // (see TemplateCsvByTypeIu), then CSV name alone.
            template = templates.TemplateIUByTypeMeter(device.Ied.TemplateCsv, device.Ied.DevType, device.Ied.DevMod, countable: true);
            if (template == null)
              template = templates.TemplateIUByTypeMeter(TemplateCsvByTypeIu(device.Ied.DevType, device.Ied.DevMod), device.Ied.DevType, device.Ied.DevMod, countable: true);

            if (template == null)
              template = templates.TemplateIUByTemplateCsv(device.Ied.TemplateCsv);

            // Add cannot throw on a duplicate here, because the key was checked just above.
            templatesIu.Add(keyTuple, template);
          }
          device.TemplateDevice = template;
        }
        else if (device.IsTemplateIU_CEE)
        {
          var keyTuple = new Tuple<string, TypeIU, int>(device.Ied.TemplateCsv, device.Ied.DevType, device.Ied.DevMod);;
          if (!templatesIuCee.TryGetValue(keyTuple, out var template))
          {
            // For an IED paired with a CEE, a CEE-capable template is required, and there is no
            // fallback by type name.
            template = templates.TemplateIUByTypeMeter(device.Ied.TemplateCsv, device.Ied.DevType, device.Ied.DevMod, countable: true, cee: true);
            if (template == null)
              template = templates.TemplateIUByTemplateCsv(device.Ied.TemplateCsv);

            templatesIuCee.Add(keyTuple, template);
          }
          device.TemplateDevice = template;
        }
        else if (device.IsOnlyTemplateCEE)
        {
          var keyTuple = new Tuple<string, TypeCEE, int>(device.Cee.TemplateCsv, device.Cee.TypeCEE, device.Cee.SubTypeCEE);
          if (!templatesCee.TryGetValue(keyTuple, out var template))
          {
            template = templates.TemplateCeeByTypeMeter(device.Cee.TemplateCsv, device.Cee.TypeCEE, device.Cee.SubTypeCEE);
            if (template == null)
              template = templates.TemplateIUByTemplateCsv(device.Cee.TemplateCsv);

            templatesCee.Add(keyTuple, template);

          }
          device.TemplateDevice = template;
        }


      }   
    }

    /// <summary>
    /// Объеденить типы ИУ[ied] и типы ФЦ[cee] в список задающих прибор, есл такие нету добавить, если не получается объединить сформировать отдельные ied или cee
    /// </summary>
    public static IList<InfoDevice> MergeDevices(ICollection<InfoIED> iedDevices, ICollection<InfoCEE> ceeDevices)
    {
      // найти шаблон
      var templates = ExtensionsModel.AddressSpace().TemplatesMeters(true).ToArray();
      List<InfoDevice> result = new List<InfoDevice>();
      var infoDevices = MergeBaseDevices(iedDevices, ceeDevices);
      // For empty input, an empty list is returned without touching templates.
      if (infoDevices == null || infoDevices.Count == 0) return result;
      result = infoDevices.Select(bd => new InfoDevice(bd)).ToList();
      // The intermediate list returned by MergeBaseDevices is cleared after it has been wrapped
      // into InfoDevice objects.
      infoDevices.Clear();
      UpdateTemplateDevice(result);      
      Logger logger = LogManager.GetCurrentClassLogger();
      foreach (var res in result)
      {
       // Если активно чтение шаблонов при инициализации сравнить свойства из шаблона
      if (res.HaveTemplateCsvDevice)
        {
          // When a template is found, its XML and uppercased CSV name override the values taken
          // from the source data.
          res.TemplateXml = res.TemplateDevice.Get(PropertyType.PROP_TEMPLATE_DEVICE_XML, string.Empty);
          res.TemplateCsv = res.TemplateDevice.Get(PropertyType.TemplateCsv, string.Empty).ToUpper();
          res.LoadedTemplateCsv = res.TemplateCsv;
        }
        else
        {
          // Without a template, the IED's CSV name has priority over the CEE's; both unknown parts
          // are logged as errors.
          res.TemplateCsv = res?.Ied?.TemplateCsv ?? res?.Cee?.TemplateCsv;
          res.TemplateXml = string.Empty;
          if (res?.Ied != null)
            logger.Error("'{0}' Неизвестный ИУ {1} исполнение={2}", res?.Ied?.NameOPC, res?.Ied?.DevType, res?.Ied?.DevMod);
          if (res?.Cee != null)
            logger.Error("'{0}' Неизвестный СЭЭ {1}", res?.Cee?.TemplateCsv, res?.Cee?.Name);

          if (!string.IsNullOrWhiteSpace(res.TemplateCsv))
            logger.Info("Неизвестный шаблон csv '{0}'", res.TemplateCsv);

        }

      }
      return result;
    }

    /// <summary>
    /// Найти шаблон
    /// </summary>
    public static string TemplateCsvByTypeIu(TypeIU typeDevice, int modification)
    {
      switch (typeDevice)
      {
        case TypeIU.VALNEVIA_PR24:
          // Modification 3 selects the С03 variant; every other value maps to С01.
          return modification == 3 ? "МИР_С03" : "МИР_С01";
        case TypeIU.KPR01_PR24:
          return "КПР_01";
        case TypeIU.KPR01_PR24_IEC104:
          return "КПР_01_МЭК104";
        case TypeIU.KP_ST4: // ТИ СЭТ-4
          return "СЭТ4_ТМ_03";
      }
      // For unlisted types this returns an empty string, and the type-based fallback lookup then
      // receives an empty CSV name.
      return string.Empty;
    }
  }
}
