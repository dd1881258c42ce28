using Grid;
using Melnoro.Dictionary;
using Melnoro.IKPBasis;

namespace Melnoro.Model.KP
{
	public class InfoDevice: InfoDeviceBase
	{
		public IObjectBase TemplateDevice = null;
		public AgentMeter Agent = null;

		public InfoDevice()
		{
		}

		/// <summary>
		/// Copies only the template references of the given device; the agent and the CSV template
		/// object start unset.
		/// </summary>
		public InfoDevice(InfoDeviceBase device)
		{
			Ied         = device.Ied;
			Cee         = device.Cee;
			TemplateCsv = device.TemplateCsv;
			LoadedTemplateCsv = device.LoadedTemplateCsv;
			TemplateXml = device.TemplateXml;
		}

		/// <summary>
		/// <para>Шаблонность по xml из CommonFiles</para>
		/// </summary>
		public bool HaveTemplateXmlDevice => TemplateXml.IsTemplateDevice();

		/// <summary>
		/// <para>Шаблонность по csv из CommonFiles</para>
		/// </summary>
		public bool HaveTemplateCsvDevice => TemplateDevice != null;

		public bool IsOnlyTemplateIU  => Ied != null && Cee == null;
		public bool IsOnlyTemplateCEE => Cee != null && Ied == null;
		public bool IsTemplateIU_CEE  => Ied != null && Cee != null;

		/// <summary>
		///  Регистрация обработчика, если еще не было
		/// </summary>
		public void RegistrateAgent(AgentMeter agent)
		{
			if (Agent == null)
			{
				Agent = agent;
			}
		}
	}
}
