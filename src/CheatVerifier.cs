/*
 * Tracks server-side ammo and shot timing for each shooter and answers cheat checks from them.
 * OnSpawnBullet has to run for each spawned bullet, since IsAmmoCheater and IsSpeedAmmoHitCheater
 * read the counters it keeps.
 */
using UnityEngine;
using uLink;

class CheatVerifier {

    internal static void OnSpawnBullet(NetworkViewID attackerId) {
		NetworkView view = NetworkView.Find(attackerId);
		if (view == null) {
			return;
		}
		
        ServerPersonBehaviour spb = view.GetComponent<ServerPersonBehaviour>();
		if (spb == null) {
			return;
		}
		
		LobbyPerson p = spb.GetPerson();
        if (p == null)
            return;
		// A count below zero after this means more bullets than the magazine held.
		p.realAmmoInMagazine--;

        // rate cheat calculation
        const int COUNT = 3;
        spb.bulletCount += 1;
        float current = Time.time;
        // On every third bullet, Elapsed becomes the average milliseconds per shot since the last
        // sample: last sample 10.0 s, now 10.6 s gives 200.
        if (spb.bulletCount % COUNT == 0) {
            spb.Elapsed = (int)((current - spb.LastSpawnBullet) * 1000f / COUNT);
            spb.LastSpawnBullet = current;
        }
    }
	
	internal static bool IsAmmoCheater(LobbyPerson p) {
		return p == null ? false : p.realAmmoInMagazine < 0;
	}

	internal static bool IsAmmoCheater(ServerPersonBehaviour spb) {
		return IsAmmoCheater(spb.GetPerson());
	}

    internal static bool IsBirdCheater(LobbyPerson p)
    {
        return p == null ? false : p.birdCheater;
    }

    internal static bool IsBirdCheater(ServerPersonBehaviour spb)
    {
        return IsBirdCheater(spb.GetPerson());
    }

    internal static bool IsSpeedAmmoHitCheater(ServerPersonBehaviour attacker_spb, Assets.Scripts.CommonServerData.Entries.Item ammo) {
        if (attacker_spb.PersonType == Assets.Scripts.CommonServerData.Entries.PersonType.Plasmagun || attacker_spb.PersonType == Assets.Scripts.CommonServerData.Entries.PersonType.Flamethrower)
            return false;
        // The base rate is cut by the percent bonus in integer math, so 300 with bonus 10 gives
        // 270; the hit is flagged when Elapsed × 1.3 is below 270, that is under about 208 ms.
        // Plasmagun and flamethrower are exempt.
        int rateOfFire = attacker_spb.weapon.RateOfFire * (100 - attacker_spb.GetBonus(Assets.Scripts.CommonServerData.Entries.Stats.RateOfFire, ammo)) / 100;
        return attacker_spb.Elapsed * 1.3 < rateOfFire;
    }
}
