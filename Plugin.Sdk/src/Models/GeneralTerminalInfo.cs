using System;

namespace Plugin.Sdk.Models;

/// <summary>Снимок данных терминала для SDK-плагинов.</summary>
public class GeneralTerminalInfo
{
    /// <summary>Идентификатор терминала.</summary>
    public Guid TerminalId { get; set; }

    /// <summary>Наименование терминала.</summary>
    public string TerminalName { get; set; }

    /// <summary>Идентификатор группы терминалов.</summary>
    public Guid TerminalsGroupId { get; set; }

    /// <summary>Имя группы терминалов.</summary>
    public string TerminalsGroupName { get; set; }

    /// <summary>Название ресторана, к которому относится терминал.</summary>
    public string RestaurantName { get; set; }

    /// <summary>Название компании, к которой относится ресторан.</summary>
    public string CompanyName { get; set; }

    /// <summary>Версия прикладного фронтенда.</summary>
    public string FrontVersion { get; set; }

    /// <summary>Путь к каталогу конфигурационных данных.</summary>
    public string ConfigsDirectoryPath { get; set; }

    /// <summary>Адрес ресторана.</summary>
    public string RestaurantAddress { get; set; }

    /// <summary>Идентификатор ресторана в CRM.</summary>
    public int? RestaurantCrmId { get; set; }

    /// <summary>ИНН объекта общепита.</summary>
    public string RestaurantTaxId { get; set; }

    /// <summary>Идентификатор общепита в iiko.</summary>
    public string RestaurantIikoUid { get; set; }

    /// <summary>Код подразделения общепита.</summary>
    public string RestaurantDepartmentCode { get; set; }

    /// <summary>Идентификатор подразделения общепита в CRM.</summary>
    public Guid? RestaurantDepartmentId { get; set; }

    /// <summary>Идентификатор пользователя PluginUser, от имени которого работает плагин.</summary>
    public Guid PluginUserId { get; set; }

    /// <summary>Юридический адрес ИП или юридического лица.</summary>
    public string RestaurantLegalAddress { get; set; }

    /// <summary>Наименование ИП или юридического лица.</summary>
    public string RestaurantLegalName { get; set; }

    /// <summary>Регистрационный номер ИП или юридического лица.</summary>
    public string RestaurantRegistrationNumber { get; set; }
}
