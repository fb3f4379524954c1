// Stand-in for the front host that loads plugins; the host itself is not rebuilt here. It plays
// the host for the tests and the example: it holds the configs and data folders, the terminal, the
// signed-in user and that user's PIN, raises screen and order changes, writes the log to the
// console, and installs itself into PluginContext. Its licence check always refuses.
using System;
using System.IO;
using System.Reactive.Subjects;
using Resto.Front.Api.Data.Common;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Organization;
using Resto.Front.Api.Data.Payments;
using Resto.Front.Api.Data.Screens;
using Resto.Front.Api.Data.Security;
using Resto.Front.Api.Devices;
using Resto.Front.Api.Exceptions;

namespace Resto.Front.Api
{
    public sealed class FrontHost : ILog, ILicensingService, IOperationService, IPluginIntegrationService, INotificationService, IServiceProvider
    {
        private readonly Subject<IScreen> _screenChanged = new Subject<IScreen>();
        private readonly Subject<EntityChangedEventArgs<IOrder>> _orderChanged = new Subject<EntityChangedEventArgs<IOrder>>();

        /// <summary>Creates both folders if they are missing.</summary>
        public FrontHost(string configsDirectory, string dataDirectory, Terminal terminal)
        {
            ConfigsDirectory = Directory.CreateDirectory(configsDirectory).FullName;
            DataDirectory = Directory.CreateDirectory(dataDirectory).FullName;
            Terminal = terminal;
        }

        public string ConfigsDirectory { get; }
        public string DataDirectory { get; }
        public Terminal Terminal { get; }

        /// <summary>The signed-in user, or null when nobody is signed in.</summary>
        public User User { get; set; }

        /// <summary>The PIN that authenticates <see cref="User"/>.</summary>
        public string UserPin { get; set; }

        /// <summary>What GetDefaultCredentials gives; null when the host has none.</summary>
        public ICredentials DefaultCredentials { get; set; }

        public IObservable<IScreen> ScreenChanged => _screenChanged;
        public IObservable<EntityChangedEventArgs<IOrder>> OrderChanged => _orderChanged;

        public void Install()
        {
            PluginContext.Log = this;
            PluginContext.Services = this;
            PluginContext.Licensing = this;
            PluginContext.Operations = this;
            PluginContext.Integration = this;
            PluginContext.Notifications = this;
        }

        public void ChangeScreen(IScreen screen) => _screenChanged.OnNext(screen);

        public void ChangeOrder(EntityEventType eventType, IOrder order) =>
            _orderChanged.OnNext(new EntityChangedEventArgs<IOrder>(eventType, order));

        public void Info(string message) => Console.WriteLine("INFO  " + message);
        public void Warn(string message) => Console.WriteLine("WARN  " + message);
        public void Error(string message) => Console.WriteLine("ERROR " + message);
        public void Error(string message, Exception exception) => Console.WriteLine("ERROR " + message + Environment.NewLine + exception);

        public IDisposable RegisterPaymentSystem(IPaymentProcessor paymentProcessor, bool canProcessPaymentsInBackground, FiscalPaymentTypeGroup fiscalPaymentTypeGroup) =>
            throw new LicenseRestrictionException("The host's licence does not allow payment systems.");

        public IDisposable RegisterChequeTaskProcessor(IChequeTaskProcessor chequeTaskProcessor) =>
            throw new LicenseRestrictionException("The host's licence does not allow cheque task processors.");

        public ICredentials AuthenticateByPin(string pin)
        {
            if (User == null || UserPin == null || pin != UserPin)
                throw new AuthenticationException("No user has this PIN.");
            return new UserCredentials(User);
        }

        public ICredentials GetDefaultCredentials() =>
            DefaultCredentials ?? throw new AuthenticationException("The host has no default credentials.");

        public Terminal GetHostTerminal() => Terminal;

        public User GetCurrentUser() => User;

        public string GetConfigsDirectoryPath() => ConfigsDirectory;

        public string GetDataStorageDirectoryPath() => DataDirectory;

        public object GetService(Type serviceType) => serviceType.IsInstanceOfType(this) ? this : null;

        /// <summary>Credentials of the user that a PIN authenticated.</summary>
        public sealed class UserCredentials(User user) : ICredentials
        {
            public User User { get; } = user;
        }
    }
}
