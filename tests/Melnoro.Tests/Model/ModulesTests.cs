using System.Linq;
using Melnoro.IKPBasis.KP;
using Melnoro.Model.KP;
using Melnoro.Model.KP.Task.TM.Modules;
using Xunit;
using Project = Melnoro.Tests.ModelKP.TasksTests.Project;

namespace Melnoro.Tests.Model
{
    [Collection("SimpleIoc")]
    public class ModulesTests
    {
        /// <summary>
        /// A TM module asked for by its number with creation (TaskModTM, as the MP-04 module readers ask for a module
        /// their files name) is made on the modules' CAN line with its inputs; and an MP-04's inputs get their
        /// IEC 60870-5 address from the controller's default addressing (Iec870), the module table's.
        /// </summary>
        [Fact]
        public void AModuleNamedByNumberIsCreatedOnCanAndAddressedByTheControllersDefault()
        {
            using (var project = new Project())
            {
                var created = project.Controller.TM.ModuleTSbyDevnum(1, true);

                Assert.NotNull(created);
                Assert.Equal(2, created.Number);
                Assert.Same(created, project.Controller.TM.ModuleTSbyDevnum(1, false));
                var agent = project.Controller.Agents<AgentModule>().Single(a => a.Device == created);
                Assert.Equal(KP_Interface.CAN1, agent.Interface.SelectInterface);

                var first = project.Controller.TM.ModuleTSbyDevnum(0, false).InputsTS().Single(i => i.Number == 1);
                Assert.Equal(4096, first.GetIoaCommonDefault());
                Assert.Equal(4096, first.GetIoaByDefaultAddressing(ExtensionsIoa.TOIType.Begin));
            }
        }
    }
}
