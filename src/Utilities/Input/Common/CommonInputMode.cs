/*
 * Input modes: disabled, UI, gameplay or menu.
 */
namespace _Project.Develop.Runtime.Utilities.Input.Common
{
    public enum CommonInputMode
    {
        Disabled,
        UI,
        Gameplay,
        Menu
    }
}
