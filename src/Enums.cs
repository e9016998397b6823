namespace UniLauncher
{
    /// <summary>The launcher's interface language; language.txt stores its name.</summary>
    public enum AppLanguage { Turkish, English }

    /// <summary>The screens MainWindow navigates between.</summary>
    public enum AppView { Loading, Home, EarlyAccess, Detail, DebugLog }

    /// <summary>The products the launcher installs and starts.</summary>
    public enum ProductType { Player, Studio }

    /// <summary>Where a product's Detail screen stands; ProductManager reports each change.</summary>
    public enum ApplicationState { Checking, ReadyToInstall, Installing, UpdateAvailable, Updating, UpToDate, Error }
}
