// Stand-in for enigma_ide64 (Enigma Protector licence check): there is no licence here, so the check always refuses.

/// <summary>
/// Проверка лицензии Enigma Protector. Заменитель: лицензия не найдена, дней не осталось; обойти проверку нельзя.
/// </summary>
public static class Enigma_IDE64
{
    public static bool EP_CheckupIsEnigmaOk() { return false; }

    public static int EP_RegKeyDaysLeft() { return 0; }

    public static int EP_TrialDaysLeft() { return 0; }
}
