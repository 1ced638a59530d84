/*
 * Provides a process-wide helper for device services such as the language code, keeping the app in
 * the foreground, shortcuts, update prompts and email, reached through Instance. Until SetInstance
 * installs a platform subclass, Instance lazily creates this base type with a null logger. The
 * base methods only log a not-initialized message and return defaults.
 */
using System;

internal class ISystemHelper : IGameManager
{
    private static ISystemHelper instance = null;

    public ISystemHelper(ILogger logger) : base(logger)
    {
    }

    public static ISystemHelper Instance
    {
        get
        {
            if (instance == null)
            {
                instance = new ISystemHelper(null);
            }

            return instance;
        }
    }

    public static void SetInstance(ISystemHelper theInstance)
    {
        instance = theInstance;
    }

    private void NotInitialized()
    {
        ILogger.Instance.Send("ISystemHelper not initialized!!!!!!!!!!!!!!");
    }

    public virtual int GetLanguageCode()
    {
        NotInitialized();
        // 0 here, and an empty string in GetEmail, are the fallback values callers receive when no
        // platform helper has been installed.
        return 0;
    }

    public virtual void KeepForeground(bool keep)
    {
        NotInitialized();
    }

    public virtual void AddShortcut()
    {
        NotInitialized();
    }

    public virtual void ShowUpdateMessageBox(string title, string text, string yes, string no)
    {
        NotInitialized();
    }

    public virtual string GetEmail()
    {
        NotInitialized();
        return String.Empty;
    }
}
