/*
 * Wizard button flags: distinct bit values that combine with OR, and Nothing is zero.
 */
namespace ZenvoRa
{
    public enum WizardButton
    {
        Back = 1,
        Next = 2,
        Finish = 4,
        DisabledFinish = 8,
        Nothing = 0,
    }
}
