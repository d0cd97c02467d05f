/*
 * Identifiers for epilogue entries: None at zero, then victory kinds, many story outcomes, and
 * finally GenericStory, GenericCompanion, Starting and Ending.
 */
using UnityEngine;

public enum EpilogueId
{
  None,
  RenownVictory,
  WealthVictory,
  KnowledgeVictory,
  /// <summary>
  /// Each value comes only from declaration order, so adding a member here renumbers every later
  /// one, including Starting and Ending.
  /// </summary>
  fortlariusoutlawsdefeated,
  fortlariusimperialsdefeated,
  SecretsBelow,
  goldentheorykandakeleft,
  goldentheoryleviathanreturned,
  goldentheoryleviathanthwarted,
  daneramsgambit,
  daneramjoined,
  danerampassed,
  TheSourceofDiscord,
  wyrmpoisoned,
  wyrmkept,
  harvekwithson,
  harvekwithoutson,
  renkailonforfeitlifedrain,
  renkailontooklifedrain,
  criftaakilledaboleader,
  criftaakilledhandler,
  gorgoroarmor,
  garrikbusiness,
  finndurarthrevealedsecret,
  finndurarthkeptsecret,
  nedirbounddemon,
  skornarsailedaway,
  eylaniforgavehusband,
  eylaniseparatedfromhusband,
  voraxreleased,
  GenericStory,
  GenericCompanion,
  Starting,
  Ending,
}
