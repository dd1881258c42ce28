using System;
using System.Globalization;
using System.Linq;
using Melnoro.IKPBasis.CEE;
using Melnoro.View.Converters;
using Melnoro.ViewModel.DialogViewModels;
using Xunit;

namespace Melnoro.Tests.Views
{
    /// <summary>
    /// The profile reset dialog (Melnoro.View SelectProfileResetTypeView): its list is the view model's OnLinux through
    /// SupportedProfileResetTypeConverter, each choice shown through ProfileResetTypeToStringConverter.
    /// </summary>
    public class ProfileResetTypeViewTests
    {
        [Fact]
        public void LinuxControllerOffersOnlyItsDepthsEachByItsText()
        {
            var vm = new SelectProfileResetTypeViewModel(true);
            var choices = (ProfileResetType[])new SupportedProfileResetTypeConverter()
                .Convert(vm.OnLinux, typeof(object), null, CultureInfo.CurrentCulture);
            var toText = new ProfileResetTypeToStringConverter();
            var texts = choices.Select(t => (string)toText.Convert(t, typeof(string), null, CultureInfo.CurrentCulture)).ToArray();

            Assert.Equal(new[]
            {
                "Текущий месяц", "Прошедший месяц", "Прошедшие 2 месяца", "Прошедший 3 месяца",
                "Текущие сутки", "Прошедшие сутки", "Прошедшие 2 суток", "Прошедшие 3 суток", "Прошедшие 4 суток", "Прошедшие 5 суток"
            }, texts);
        }

        [Fact]
        public void OtherControllerOffersEveryDepthAndOneWithoutTextShowsItsName()
        {
            var vm = new SelectProfileResetTypeViewModel(false);
            var choices = (Array)new SupportedProfileResetTypeConverter()
                .Convert(vm.OnLinux, typeof(object), null, CultureInfo.CurrentCulture);

            Assert.Equal(Enum.GetValues(typeof(ProfileResetType)).Length, choices.Length);
            Assert.Equal("ResetWithBackup", new ProfileResetTypeToStringConverter()
                .Convert(vm.ResetType, typeof(string), null, CultureInfo.CurrentCulture));
        }
    }
}
