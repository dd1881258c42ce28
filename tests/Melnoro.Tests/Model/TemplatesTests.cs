using Grid;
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
    }
}
