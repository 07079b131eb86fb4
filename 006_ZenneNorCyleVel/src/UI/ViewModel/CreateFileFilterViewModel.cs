/*
 * Backs a dialog that collects a file filter pattern and description and stores them as a new
 * filter record. The create command is enabled only while both fields are non-empty. Running it
 * opens a unit of work from the IoC container and creates the filter, stamped with the current
 * local time and the client device string. It then saves and raises the closing request so the
 * hosting view can close.
 */
using System;
using System.Windows;
using System.Windows.Input;
using ZenneNor.CyleVel.Configuration;
using ZenneNor.CyleVel.Core.FileSystem;
using ZenneNor.CyleVel.DAL;
using ZenneNor.CyleVel.IoC;
using ZenneNor.PublicUI.WPF.MVVM;

namespace ZenneNor.CyleVel.UI.ViewModel
{
    public class CreateFileFilterViewModel : ZenneNor.PublicUI.WPF.MVVM.ViewModel
    {
        private readonly IConfiguration configuration;

        public CreateFileFilterViewModel() :base("New filter")
        {
            this.configuration = IocContainer.Get<IConfiguration>();
        }

        private string pattern;
        public string Pattern
        {
            get { return pattern; }
            set
            {
                pattern = value;
                this.OnPropertyChanged("Pattern");
            }
        }

        private string description;
        public string Description
        {
            get { return description; }
            set
            {
                description = value;
                this.OnPropertyChanged("Description");
            }
        }

        private ICommand createFilterCommand;
        public ICommand CreateFilter
        {
            get
            {
                if (createFilterCommand == null)
                {
                    // The command is built on first access and cached; its CanExecute re-checks
                    // both fields.
                    createFilterCommand = new RelayCommand(x => this.CreateFilterInternal(), x => this.CanCreateFilterInternal());
                }

                return createFilterCommand;
            }
        }

        private bool CanCreateFilterInternal()
        {
            // IsNullOrEmpty is used, so text made only of spaces counts as filled in.
            return !string.IsNullOrEmpty(this.Pattern) && !string.IsNullOrEmpty(this.Description);
        }

        private void CreateFilterInternal()
        {
            // The unit of work is disposed when the using block ends, after SaveChanges has run.
            using (var repository = IocContainer.Get<IUnitOfWork>())
            {
                var info = IocContainer.Get<IDeviceInformation>();
                var fileFilter = new CyleVelFileFilter
                {
                    Pattern = this.pattern,
                    Description = this.description,
                    CreatedOn = DateTime.Now,
                    CreatedBy = info.GetClientDeviceString(),
                };
                repository.CyleVelFileFilterRepository.Create(fileFilter);
                repository.SaveChanges();
            }

            // The close request is reached only if creating and saving did not throw, so a failed
            // save leaves the dialog open.
            this.OnRequestClosing(null);
        }
    }
}
