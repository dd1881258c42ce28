using System.IO;
using Melnoro.ViewModel.DialogViewModels;
using Xunit;

namespace Melnoro.Tests.ViewModel
{
    /// <summary>
    /// The object types last added under each parent type: saved when the program closes
    /// (StartViewModel.mainView_Closed) and loaded at start (StartViewModel.Load).
    /// </summary>
    [Collection("SimpleIoc")]
    public class LastTypeTests
    {
        [Fact]
        public void TypesSavedAtCloseComeBackAtStartAndABrokenFileGivesNone()
        {
            var file = Path.Combine(Path.GetTempPath(), "LastTypes-" + System.Guid.NewGuid().ToString("N") + ".dat");
            try
            {
                LastType.Load(file);
                Assert.Equal(-1, LastType.LastTypeFor(100));
                LastType.SetLastTypeFor(100, 7);
                LastType.SetLastTypeFor(200, 9);
                LastType.SetLastTypeFor(100, 8);
                LastType.Save(file);

                LastType.SetLastTypeFor(300, 1);
                LastType.Load(file);
                Assert.Equal(8, LastType.LastTypeFor(100));
                Assert.Equal(9, LastType.LastTypeFor(200));
                Assert.Equal(-1, LastType.LastTypeFor(300));

                // Cut inside the second pair: nothing of the file is taken.
                var bytes = File.ReadAllBytes(file);
                System.Array.Resize(ref bytes, bytes.Length - 2);
                File.WriteAllBytes(file, bytes);
                LastType.Load(file);
                Assert.Equal(-1, LastType.LastTypeFor(100));
            }
            finally
            {
                File.Delete(file);
            }
        }
    }
}
