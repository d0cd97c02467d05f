/*
 * Serializable record pairing a CodexEntry with a block index, two logic flags and an integer
 * value, each copied unchanged by the constructor.
 */
using System;
using UnityEngine;

[Serializable]
public class CodexDependency
{
	public int blockidx;

	public bool logic_not;

	public bool logic_or;

	public CodexEntry codex;

  public int value;

  public CodexDependency(int blockidx, CodexEntry codex, bool logic_not, bool logic_or, int value)
  {
    this.blockidx = blockidx;
    this.codex = codex;
    this.logic_not = logic_not;
    this.logic_or = logic_or;
    this.value = value;
  }
}
