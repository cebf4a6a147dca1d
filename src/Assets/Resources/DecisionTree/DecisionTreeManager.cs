/*
 * Builds, from a comma-separated text resource, a tree of battle turns in which each child is
 * keyed by the player's move category and stores both sides' points and the enemy's reply
 * category. CreateDecisionTree reads every row after the header in groups of four cells, uses the
 * leading blank groups to find the depth to branch from, and chains the remaining groups as
 * successive descendants. Start rebuilds the tree unconditionally, and DecisionTreeRoot builds it
 * lazily if it is read first; Enemy stores the root when its monster data says Gallanix starts.
 */
using UnityEngine;
using TelneRen.Utils;
using System.Collections.Generic;

/// <summary>
/// Builds the decision tree that will be followed from a CSV resource.
/// </summary>
public class DecisionTreeManager : MonoSingleton<DecisionTreeManager>
{
	public class TreeNode
	{
		public enum PlayerMoveCategory
		{
			ACC_SAL,
			AGR,
			ASE,
			AYU,
			DUD,
			EMP_LLO,
			ACC_SAL_DUD_EMP_LLO,
			ASE_AYU
		}
	
		public enum EnemyMoveCategory
		{
			FRA,
			AGRA,
			AGRE,
			CEL,
			DUD,
			ENO,
			TRI,
			GF,
			MEH
		}
	
		/// <summary>
		/// Null only for the root; set by AddChildNode and followed by the parser to climb back to
		/// a shallower depth.
		/// </summary>
		public TreeNode							parentNode;
		public Dictionary<PlayerMoveCategory, TreeNode>	childNodes;
		public int								playerPoints;
	
		public EnemyMoveCategory	enemyMoveCategory;
		public int					enemyPoints;
	
		/// <summary>
		/// The root is 0 and each parsed child is its parent's depth plus one; the parser compares
		/// this with the number of leading blank groups on a row.
		/// </summary>
		public int					nodeDeepness;
		public bool					endNode;
		/// <summary>
		/// Holds, unchanged, the whole cell whose text contains END.
		/// </summary>
		public string				endConditions;
	
		public Dictionary<PlayerMoveCategory, TreeNode> ChildNodes
		{
			get
			{
				if ( childNodes == null)
				{
					childNodes = new Dictionary<PlayerMoveCategory, TreeNode>();
				}

				return childNodes;
			}
			
		}
		
		/// <summary>
		/// Collapses the product categories to six tree keys. The combined keys ASE_AYU and
		/// ACC_SAL_DUD_EMP_LLO are never returned here and only come from the CSV. An unmatched
		/// category falls back to EMP_LLO.
		/// </summary>
		public static PlayerMoveCategory PlayerProductToMoveCategory( Gallanix.BattleSystem.PlayerProductData productData )
		{
			switch ( productData.category ) 
			{
				case Gallanix.BattleSystem.PlayerProductData.Category.ASK_FOR_HELP:
					return PlayerMoveCategory.AYU;
				case Gallanix.BattleSystem.PlayerProductData.Category.ASSERTIVE:
					return PlayerMoveCategory.ASE;
				case Gallanix.BattleSystem.PlayerProductData.Category.CRY:
					return PlayerMoveCategory.EMP_LLO;
				case Gallanix.BattleSystem.PlayerProductData.Category.ENABLE:
					return PlayerMoveCategory.ACC_SAL;
				case Gallanix.BattleSystem.PlayerProductData.Category.HIDE:
					return PlayerMoveCategory.AYU;
				case Gallanix.BattleSystem.PlayerProductData.Category.PARALYZE:
					return PlayerMoveCategory.DUD;
				case Gallanix.BattleSystem.PlayerProductData.Category.PHYSICAL_ATTACK:
					return PlayerMoveCategory.AGR;
				case Gallanix.BattleSystem.PlayerProductData.Category.PLUNGER:
					return PlayerMoveCategory.EMP_LLO;
				case Gallanix.BattleSystem.PlayerProductData.Category.RUN:
					return PlayerMoveCategory.AYU;
				case Gallanix.BattleSystem.PlayerProductData.Category.VERBAL_ATTACK:
					return PlayerMoveCategory.AGR;
			}
			return PlayerMoveCategory.EMP_LLO;
		}
		
		public static EnemyMoveCategory StringToEnemyMoveCategory( string moveCat )
		{
			switch (moveCat)
			{
				case "FRA":
					return EnemyMoveCategory.FRA;
				case "AGRA":
					return EnemyMoveCategory.AGRA;
				case "AGRE":
					return EnemyMoveCategory.AGRE;
				case "CEL":
					return EnemyMoveCategory.CEL;
				case "DUD":
					return EnemyMoveCategory.DUD;
				case "ENO":
					return EnemyMoveCategory.ENO;
				case "TRI":
					return EnemyMoveCategory.TRI;
				case "GF":
					return EnemyMoveCategory.GF;
				case "MEH":
					return EnemyMoveCategory.MEH;
			}
		
			return EnemyMoveCategory.FRA;
		}
		
		/// <summary>
		/// CSV labels use hyphens where the enum uses underscores, the label AGRE maps to AGR, and
		/// any unrecognised label becomes ACC_SAL.
		/// </summary>
		public static PlayerMoveCategory StringToPlayerMoveCategory( string moveCat )
		{
			switch (moveCat)
			{
				case "ACC-SAL":
					return PlayerMoveCategory.ACC_SAL;
				case "AGRE":
					return PlayerMoveCategory.AGR;
				case "ASE":
					return PlayerMoveCategory.ASE;
				case "AYU":
					return PlayerMoveCategory.AYU;
				case "DUD":
					return PlayerMoveCategory.DUD;
				case "EMP-LLO":
					return PlayerMoveCategory.EMP_LLO;
				case "ASE-AYU":
					return PlayerMoveCategory.ASE_AYU;
				case "ACC-SAL-DUD-EMP-LLO":
					return PlayerMoveCategory.ACC_SAL_DUD_EMP_LLO;
			}
		
			return PlayerMoveCategory.ACC_SAL;
		}
		
		/// <summary>
		/// The back-link is set before the duplicate check, so a rejected node still points at this
		/// node even though it is not stored.
		/// </summary>
		public void AddChildNode( TreeNode childNode, PlayerMoveCategory moveCat )
		{
			Debug.Log("AddChildNode | deepness: " + nodeDeepness + " moveCat: " + moveCat );
		
			childNode.parentNode = this;
			if (!ChildNodes.ContainsKey(moveCat))
			{
				childNodes.Add ( moveCat, childNode );
			}
			else
			{
				Debug.LogError("Current node already has a child for " + moveCat);
			}
		}
	}
	
	public TreeNode decisionTreeRoot;
	
	public TreeNode DecisionTreeRoot
	{
		get
		{
			if ( decisionTreeRoot == null )
			{
				CreateDecisionTree();
			}
			return decisionTreeRoot;
		}
	}
	
	void Start()
	{
		CreateDecisionTree();
	}
	
	private void CreateDecisionTree()
	{
		TextAsset csvFile = Resources.Load<TextAsset>("DecisionTree/TreeInfo");
		string strData = csvFile.text;
		// Rows split only on CRLF; a file with bare LF endings yields a single row, which is
		// skipped as the header, leaving the root with no children.
		string[] rows = strData.Split( new string[]{ "\r\n" }, System.StringSplitOptions.None );
	
		decisionTreeRoot = new TreeNode();
	
		TreeNode newCurrentNode = decisionTreeRoot;
	
		for ( int rowIndex = 1; rowIndex < rows.Length; rowIndex++ )
		{
			string line = rows[rowIndex];
			string[] cells = line.Split( ','  );
		
			// Each blank group of four cells at the start of a row raises the depth by one. For
			// ",,,,AGRE,2,ENO,1", cells[0] is blank and cells[4] is not, so the depth is 1 and
			// parsing starts at cell 4.
			int deepnessLevel = 0;
			int start = 0;
			while ( start < cells.Length && string.IsNullOrEmpty( cells[start] ) )
			{
				deepnessLevel++;
				start += 4;
			}
			
			// Climbs from the node reached on the previous row to its ancestor at this row's
			// depth, so the row branches off the same path. With depth 1 it stops at the depth-1
			// node, and the new child becomes depth 2.
			while ( newCurrentNode.nodeDeepness > deepnessLevel )
			{
				newCurrentNode = newCurrentNode.parentNode;
			}
		
			for ( int cellIndex = start; cellIndex < cells.Length; cellIndex += 4)
			{
				// Blank groups after the first non-blank one are skipped without changing the
				// current node.
				if ( string.IsNullOrEmpty( cells[cellIndex] ) )
				{
					continue;
				}
			
				// An END cell marks the current node as a leaf but does not move away from it, so
				// any later groups on the row would become its children.
				if ( cells[cellIndex].Contains("END") )
				{
					newCurrentNode.endNode = true;
					newCurrentNode.endConditions = cells[cellIndex];
					continue;
				}
			
				// Each group holds player move, player points, enemy move and enemy points, and
				// blank points parse as 0. The next group on the same row becomes a child of this
				// node.
				var newNode = new TreeNode();
				newNode.nodeDeepness = newCurrentNode.nodeDeepness + 1;
				newNode.playerPoints = string.IsNullOrEmpty(cells[cellIndex + 1]) ? 0: int.Parse( cells[cellIndex + 1] );
				newNode.enemyMoveCategory = TreeNode.StringToEnemyMoveCategory( cells[cellIndex + 2] );
				newNode.enemyPoints =  string.IsNullOrEmpty(cells[cellIndex + 3]) ? 0: int.Parse( cells[cellIndex + 3] );
			
				newCurrentNode.AddChildNode( newNode, TreeNode.StringToPlayerMoveCategory( cells[cellIndex] ) );
				newCurrentNode = newNode;
			}
		}
	
		Debug.Log("Done");
	}
}
