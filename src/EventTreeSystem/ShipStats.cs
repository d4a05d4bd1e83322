/*
 * Holds saved ship values: hull and shield hp, per-room hp, cargo entries and ammunition counts by
 * ID.
 */
using System.Collections.Generic;

namespace EventTreeSystem
{
    public class ShipStats
    {
        public float hpHull;
        public float hpShield;
        public List<float> hpRooms = new List<float>();
        public List<int> cargo = new List<int>();
        public List<AmmoSave> ammo = new List<AmmoSave>();		

		 public class AmmoSave
		{
			public int amount;
			public int ID;			
			
			public AmmoSave(){}
			/// <summary>
			/// Argument order is amount then ID, the reverse of Part's constructor.
			/// </summary>
			public AmmoSave(int amount,int ID)
			{
				this.amount = amount;
				this.ID = ID;		
			}
		}		
    }    
}
