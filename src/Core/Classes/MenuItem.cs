/*
 * Holds one menu entry: its title, the MenuAction it stands for and an integer position; the enum
 * names seven actions.
 */
namespace GroundSchool.Core.Classes
{
    public enum MenuAction
    {
        PracticeOrTest,
        Continue,
        Update,
        Unlock,
        About,
        Library,
        Cloud
    }

    public class MenuItem
    {
        public string Title { get; set; }

        public MenuAction Action { get; set; }

        public int Position { get; set; }
    }
}
