/*
 * An empty creature type that takes all of its behaviour from VillageCreature.
 */
using UnityEngine;

public class FarmAnimal : VillageCreature {
}
