/*
 * Keeps each user's window placement between runs through .NET application settings. FirstRun,
 * Left and Top cover one window, and the Ivepr-prefixed set, which adds Width and Height, covers
 * another. Every property reads and writes the base class indexer under its own name.
 */
using System.Configuration;

namespace WELLATIA.Properties
{
    /// <summary>
    /// Положение и размер окон расчетов между запусками (настройки пользователя)
    /// </summary>
    internal sealed class User : ApplicationSettingsBase
    {
        /// <summary>
        /// A single shared instance wrapped by Synchronized, so reads and writes from different
        /// threads go through the base class's lock.
        /// </summary>
        public static User Default { get; } = (User)Synchronized(new User());

        [UserScopedSetting]
        [DefaultSettingValue("True")]
        public bool FirstRun
        {
            // The key is the property name taken by nameof, so renaming a property changes its key
            // and values stored earlier are no longer read. Until a user value is saved, the
            // getter returns the DefaultSettingValue, which is True here.
            get => (bool)this[nameof(FirstRun)];
            set => this[nameof(FirstRun)] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("0")]
        public double Left
        {
            get => (double)this[nameof(Left)];
            set => this[nameof(Left)] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("0")]
        public double Top
        {
            get => (double)this[nameof(Top)];
            set => this[nameof(Top)] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("True")]
        public bool IveprFirstRun
        {
            get => (bool)this[nameof(IveprFirstRun)];
            set => this[nameof(IveprFirstRun)] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("0")]
        public double IveprLeft
        {
            get => (double)this[nameof(IveprLeft)];
            set => this[nameof(IveprLeft)] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("0")]
        public double IveprTop
        {
            get => (double)this[nameof(IveprTop)];
            set => this[nameof(IveprTop)] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("900")]
        public double IveprWidth
        {
            get => (double)this[nameof(IveprWidth)];
            set => this[nameof(IveprWidth)] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("700")]
        public double IveprHeight
        {
            get => (double)this[nameof(IveprHeight)];
            set => this[nameof(IveprHeight)] = value;
        }
    }
}
