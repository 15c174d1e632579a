/*
 * Base source of a judge's optional second comment; it returns null, which JudgeActors treats as a
 * one-comment turn.
 */
using UnityEngine;
using FullInspector;

public class JudgeSecondCommentScript : BaseBehavior {


	public virtual string GetComment()
	{
		return null;
	}
}
