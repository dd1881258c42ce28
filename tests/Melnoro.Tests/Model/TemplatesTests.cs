using System.Linq;
using Grid;
using Melnoro.Dictionary;
using Melnoro.IKPBasis;
using Melnoro.IKPBasis.ASUTP;
using Melnoro.Logic.KP;
using Melnoro.Model.KP;
using Xunit;
using Project = Melnoro.Tests.ModelKP.TasksTests.Project;

namespace Melnoro.Tests.Model
{
    [Collection("SimpleIoc")]
    public class TemplatesTests
    {
        /// <summary>
        /// "Apply the current template" (Workspace.ReloadTemplateIu, from the components page): a meter takes the
        /// properties of the IU template of the library's IU group that has its template CSV name; a meter whose
        /// template the library lacks stays as it is.
        /// </summary>
        [Fact]
        public void AMeterTakesThePropertiesOfItsCurrentIuTemplate()
        {
            using (var project = new Project())
            {
                var meter = project.AddMeter();
                var group = project.Space.AddObject(project.Space.MelnoroTemplates(), ObjectConsts.MelnoroGroupIU);
                var template = project.Space.AddObject(group, ObjectConsts.DeviceIU);
                template.Set(PropertyType.TemplateCsv, "set4tm03");
                template.Set(PropertyType.MODIFICATION, 7);
                template.Set(PropertyType.CompanyName, "Завод");

                project.Workspace.ReloadTemplateIu(meter.Agent);

                Assert.Equal(7, meter.Object.Get(PropertyType.MODIFICATION, -1));
                Assert.Equal("Завод", meter.Object.Get(PropertyType.CompanyName, string.Empty));

                template.Set(PropertyType.TemplateCsv, "CE303");
                template.Set(PropertyType.MODIFICATION, 9);
                project.Workspace.ReloadTemplateIu(meter.Agent);
                Assert.Equal(7, meter.Object.Get(PropertyType.MODIFICATION, -1));
            }
        }

        /// <summary>
        /// A meter read from a controller's IU files (TemplatesDevice.UpdateTemplateDevice) whose template CSV name, device
        /// type and modification two library templates share takes the one able to poll it in the IU task: the template of
        /// the XML library, whose capabilities the library reader gives (ExtensionMain.SetCapabilities: Asutp), not the
        /// one configured from OPC (IU_Supports_OPC_Configuration only).
        /// </summary>
        [Fact]
        public void AMeterIsMatchedToTheTemplateAbleToPollIt()
        {
            using (var project = new Project())
            {
                project.Space.AddObject(null, ObjectConsts.TemplateRoot);
                project.Space.TemplatesMeters(true).ToArray();
                var group = project.Space.MelnoroTemplates().Child(ObjectConsts.GroupUso);
                IObjectBase AddTemplate(IU_Capabilities capabilities)
                {
                    var template = project.Space.AddObject(group, ObjectConsts.DeviceIU);
                    template.Set(PropertyType.TemplateCsv, "SET4TM03");
                    template.Set(PropertyType.TypeBMRZ, (int)TypeIU.SetTM);
                    template.Set(PropertyType.MODIFICATION, 2);
                    template.Set(PropertyType.Capabilities, capabilities);
                    return template;
                }
                AddTemplate(IU_Capabilities.IU_Supports_OPC_Configuration);
                var library = AddTemplate(IU_Capabilities.None.SetCapabilities("SET4TM03"));
                var device = new InfoDevice { Ied = new InfoIED { TemplateCsv = "SET4TM03", DevType = TypeIU.SetTM, DevMod = 2 } };

                TemplatesDevice.UpdateTemplateDevice(new[] { device });

                Assert.Same(library, device.TemplateDevice);
            }
        }
    }
}
