/*
 * Checks the view models behind the sign-up, forgot-password and profile dialogs without showing
 * any window: email validation, password matching, exclusive sign-up steps and when a profile
 * change triggers a save.
 */
using System.Linq;
using DialogViews.Dialogs;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The rules of the dialogs' view models, which their steps and saves rest on.
    /// </summary>
    public class DialogViewModelTests
    {
        [Fact]
        public void ForgotPasswordChecksTheEmailAndTheTwoPasswords()
        {
            var vm = new ForgotPasswordViewModel("Ann") { Email = "ann.school.test" };
            // The indexer gives an error message for a field, or null when the field is valid; an
            // address without "@" fails.
            Assert.NotNull(vm["Email"]);
            vm.Email = " ann@school.test ";
            Assert.Null(vm["Email"]);
            // Two unset passwords do not count as matching.
            Assert.False(vm.PasswordsMatch());
            vm.Password = "new";
            // The comparison is case-sensitive.
            vm.ConfirmPassword = "New";
            Assert.False(vm.PasswordsMatch());
            vm.ConfirmPassword = "new";
            Assert.True(vm.PasswordsMatch());
        }

        [Fact]
        public void EachStepTurnsTheOthersOff()
        {
            // Step1 is on at start, and turning any step on turns all the others off.
            var vm = new SignUpViewModel();
            Assert.True(vm.Step1);
            vm.Step2 = true;
            Assert.False(vm.Step1);
            vm.Step4 = true;
            Assert.False(vm.Step1 || vm.Step2 || vm.Step3);
            vm.Step1 = true;
            Assert.False(vm.Step4);
        }

        [Fact]
        public void ProfileIsSavedWhenTheUserChangesTheCountry()
        {
            // While Initializing is true, setting Country does not raise RefreshData, so filling
            // in the form causes no save.
            var vm = new ProfileViewModel { Initializing = true };
            var saves = 0;
            vm.RefreshData += () => saves++;
            vm.Country = "Malta";
            Assert.Equal(0, saves);
            vm.Initializing = false;
            vm.Country = "Spain";
            Assert.Equal(1, saves);
            Assert.Contains("Spain", vm.Countries);
            // The country list holds no duplicates.
            Assert.Equal(vm.Countries.Count, vm.Countries.Distinct().Count());
        }
    }
}
