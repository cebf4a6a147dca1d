/*
 * Describes one named change to a number: ID keys it in a character's modifier dictionary, type
 * and value set how ApplyModifiersToValue alters the number, and turns counts down until the
 * modifier is removed.
 */
namespace Gallanix.BattleSystem
{
	public class Modifier 
	{
		public string		ID;
		public string		desc;
		public ModifierType	type;
		public float		value;
		public int			turns;
		 
		public Modifier( string ID, ModifierType type, float value, int turns, string desc = "" )
		{
			this.ID		= ID;
			this.type	= type;
			this.value	= value;
			this.turns	= turns;
			this.desc	= desc;
		}

		public enum ModifierType
		{
			Add,
			Substract,
			Multiply,
			Divide,
			Substitute
		}
	}
}
