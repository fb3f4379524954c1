// Stand-in for the front host's plugin API (namespace Resto.Front.Api), which only the host ships.
// It holds just the members that the SDK calls; FrontHost.cs plays the host behind them.
using System;
using Resto.Front.Api.Data.Common;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Organization;
using Resto.Front.Api.Data.Payments;
using Resto.Front.Api.Data.Screens;
using Resto.Front.Api.Data.Security;
using Resto.Front.Api.Devices;

namespace Resto.Front.Api
{
    /// <summary>What the host hands a loaded plugin; FrontHost.Install fills it.</summary>
    public static class PluginContext
    {
        public static ILog Log { get; internal set; }
        public static IServiceProvider Services { get; internal set; }
        public static ILicensingService Licensing { get; internal set; }
        public static IOperationService Operations { get; internal set; }
        public static IPluginIntegrationService Integration { get; internal set; }
        public static INotificationService Notifications { get; internal set; }
    }

    /// <summary>A plugin that the host creates with its parameterless constructor and disposes when it stops.</summary>
    public interface IFrontPlugin : IDisposable
    {
    }

    public interface ILog
    {
        void Info(string message);
        void Warn(string message);
        void Error(string message);
        void Error(string message, Exception exception);
    }

    public interface ILicensingService
    {
    }

    public interface IOperationService
    {
        IDisposable RegisterPaymentSystem(IPaymentProcessor paymentProcessor, bool canProcessPaymentsInBackground, FiscalPaymentTypeGroup fiscalPaymentTypeGroup);
        IDisposable RegisterChequeTaskProcessor(IChequeTaskProcessor chequeTaskProcessor);
        ICredentials AuthenticateByPin(string pin);
        ICredentials GetDefaultCredentials();
        Terminal GetHostTerminal();
        User GetCurrentUser();
    }

    public interface IPluginIntegrationService
    {
        string GetConfigsDirectoryPath();
        string GetDataStorageDirectoryPath();
    }

    public interface INotificationService
    {
        IObservable<IScreen> ScreenChanged { get; }
        IObservable<EntityChangedEventArgs<IOrder>> OrderChanged { get; }
    }
}

namespace Resto.Front.Api.Data.Security
{
    public interface ICredentials
    {
    }
}

namespace Resto.Front.Api.Data.Payments
{
    public enum FiscalPaymentTypeGroup
    {
        Cash
    }
}

namespace Resto.Front.Api.Devices
{
    public interface IPaymentProcessor
    {
    }

    public interface IChequeTaskProcessor
    {
    }
}

namespace Resto.Front.Api.Exceptions
{
    public class LicenseRestrictionException(string message) : Exception(message);

    public class PaymentSystemRegistrationException(string message) : Exception(message);

    public class AuthenticationException(string message) : Exception(message);
}

namespace Resto.Front.Api.Data.Common
{
    public enum EntityEventType
    {
        Created,
        Updated,
        Removed
    }

    public class EntityChangedEventArgs<T>(EntityEventType eventType, T entity) : EventArgs
    {
        public EntityEventType EventType { get; } = eventType;
        public T Entity { get; } = entity;
    }
}

namespace Resto.Front.Api.Data.Orders
{
    public enum OrderStatus
    {
        New,
        Bill,
        Closed,
        Deleted
    }

    public interface IOrder
    {
        OrderStatus Status { get; }
        System.Collections.Generic.IReadOnlyList<object> Items { get; }
        System.Collections.Generic.IReadOnlyList<object> Payments { get; }
    }
}

namespace Resto.Front.Api.Data.Screens
{
    public interface IScreen
    {
    }

    /// <summary>A screen the host cannot name to plugins.</summary>
    public interface IUnknownScreen : IScreen
    {
    }
}

namespace Resto.Front.Api.Data.Organization
{
    public sealed class Terminal(Guid id, string name)
    {
        public Guid Id { get; } = id;
        public string Name { get; } = name;
    }

    public sealed class User(Guid id, string name)
    {
        public Guid Id { get; } = id;
        public string Name { get; } = name;
    }
}
