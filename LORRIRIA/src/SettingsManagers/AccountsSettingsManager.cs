/*
 * Holds the account list and a list of processed user names in memory, and stores both in one file
 * in the settings folder. LoadSettings reads an AccountsSaveState through
 * Core.XmlSecureDeserialize with the fixed key, decodes each password and rebuilds Accounts.
 * SaveSettings does the reverse, encoding passwords into copies. Failures in both are logged
 * rather than thrown.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using LORRIRIA.Interfaces;
using NLog;

namespace LORRIRIA.SettingsManagers
{
    /// <summary>
    /// "Менеджер" для сохранения и загрузки настроек аккаутнов которые представленны типом <see cref="LORRIRIA.Interfaces.AccountParams"/>
    /// </summary>
    public class AccountsSettingsManager : ISettingsManager
    {
        /// <summary>
        /// Logger для программы
        /// </summary>
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Файл для настроек по аккаунтам
        /// </summary>
        private const String AccountsSettings = @"AccountsSettings.set";
        /// <summary>
        /// Ключ для шифрованной записи настроек на диск
        /// </summary>
        private const String DX_KEY = @"<ACC_KY>";
        /// <summary>
        /// Полное имя файла с настройками
        /// </summary>
        private readonly String _settingsFullFileName;

        /// <summary>
        /// Список пользователей для которых выполнялась миграция настроек с версии 5 на 6
        /// </summary>
        public List<String> ProcessedUsers { get; private set; }
        /// <summary>
        /// Список аккаунтов
        /// </summary>
        public List<AccountParams> Accounts { get; private set; }

        /// <summary>
        /// Базовый контсруктор для "Менеджера" настроек
        /// </summary>
        /// <param name="settings">Путь к папке с настроками приложения</param>
        public AccountsSettingsManager(String settings)
        {
            // The settings file sits directly inside the given folder; Path.Combine throws if the
            // folder argument is null.
            _settingsFullFileName = Path.Combine(settings, AccountsSettings);
            // Both lists start empty, so callers can read them before LoadSettings has run.
            Accounts = new List<AccountParams>();
            ProcessedUsers = new List<string>();
        }

        /// <summary>
        /// Загрузка настроек аккаунтов с диска
        /// </summary>
        public void LoadSettings()
        {
            AccountsSaveState state;
            try
            {
                // The as cast turns a result of any other type into null, which is handled below;
                // a read that throws or returns null both fall back to an empty AccountsSaveState,
                // so no accounts are loaded.
                state = Core.XmlSecureDeserialize(typeof(AccountsSaveState), this._settingsFullFileName, DX_KEY, new[] { typeof(AccountsSaveState) }) as AccountsSaveState;
            }
            catch (Exception e)
            {
                Logger.ErrorException(null, e);
                state = new AccountsSaveState();
            }
            if (state == null)
            {
                state = new AccountsSaveState();
            }
            // Clearing happens after the fallback, so a failed load also discards accounts already
            // held in memory.
            Accounts.Clear();

            // Each stored entry becomes a new AccountParams with its password decoded; only the
            // properties listed here are carried over, so a property added to AccountParams must
            // be copied here and in SaveSettings too.
            foreach (var account in state.Accounts.ToList())
            {
                //decoding password

                Accounts.Add(
                  new AccountParams
                  {
                      Password = Core.DecodeFrom64(account.Password),
                      BrokerName = account.BrokerName,
                      Host = account.Host,
                      IsActive = account.IsActive,
                      IsManually = account.IsManually,
                      Name = account.Name,
                      Port = account.Port,
                      ServerName = account.ServerName,
                      User = account.User,
                      UserName = account.UserName,
                      IsDefault = account.IsDefault,
                      ConfigFilePath = account.ConfigFilePath,
                      UseCurrentAPIImplementation = account.UseCurrentAPIImplementation,
                      IsDemo = account.IsDemo,
                      Balance = account.Balance
                  });
            }
            // Unlike Accounts, ProcessedUsers is not cleared: names from the file are merged in
            // and duplicates are skipped, so memory {a} plus file {a, b} gives {a, b}.
            foreach (var p in state.ProcessedUsers)
            {
                if (!ProcessedUsers.Contains(p))
                {
                    ProcessedUsers.Add(p);
                }
            }
        }

        /// <summary>
        /// Сохранение настроек аккаунта на диск
        /// </summary>
        public void SaveSettings()
        {
            var saveState = new AccountsSaveState();
            // Enumerates a snapshot of Accounts and writes encoded copies into saveState, leaving
            // the passwords in memory decoded.
            foreach (var account in Accounts.ToList())
            {
                saveState.Accounts.Add(
                    new AccountParams
                    {
                        Password = Core.EncodeTo64(account.Password),
                        BrokerName = account.BrokerName,
                        Host = account.Host,
                        IsActive = account.IsActive,
                        IsManually = account.IsManually,
                        Name = account.Name,
                        Port = account.Port,
                        ServerName = account.ServerName,
                        User = account.User,
                        UserName = account.UserName,
                        IsDefault = account.IsDefault,
                        ConfigFilePath = account.ConfigFilePath,
                        UseCurrentAPIImplementation = account.UseCurrentAPIImplementation,
                        IsDemo = account.IsDemo,
                        Balance = account.Balance
                    });
            }
            // A copy, so later changes to ProcessedUsers do not alter the state being serialized.
            saveState.ProcessedUsers = ProcessedUsers.ToList();
            try
            {
                Core.XmlSecureSerialize(typeof(AccountsSaveState), _settingsFullFileName, saveState, DX_KEY, new[] { typeof(AccountsSaveState) });
            }
            catch (Exception e)
            {
                // Failures are only logged; callers get no signal that the file was not written.
                Logger.ErrorException("Failed to save AccountsSettingsManager", e);
            }
        }
    }
    
    /// <summary>
    /// Serialized form shared by LoadSettings and SaveSettings; the constructor creates both lists,
    /// so a fresh instance used on load failure iterates as empty.
    /// </summary>
    [Serializable]
    public class AccountsSaveState
    {
        public List<AccountParams> Accounts { get; set; }

        public List<string> ProcessedUsers { get; set; }

        public AccountsSaveState()
        {
            Accounts = new List<AccountParams>();
            ProcessedUsers = new List<string>();
        }
    }
}
