/*
 * Puts long-range white carrier blips at two fixed map points when the script is constructed. On
 * each tick it requests every IPL in the list, and after 300 ticks it unsubscribes from Tick.
 * Aborting the script deletes any of the blips that still exist.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using GTA;
using GTA.Math;
using GTA.Native;

public class CarriersIPLs : Script
{
    /// <summary>
    /// Counts the ticks handled so far; OnTick compares it with maxLoadFrames.
    /// </summary>
    private int loadCounter = 0;
    private readonly int maxLoadFrames = 300;
    /// <summary>
    /// Seventeen IPL names, all requested together on each tick.
    /// </summary>
    private readonly string[] ipls = new string[]
    {
        "hei_carrier",
        "hei_carrier_DistantLights",
        "hei_Carrier_int1",
        "hei_Carrier_int2",
        "hei_Carrier_int3",
        "hei_Carrier_int4",
        "hei_Carrier_int5",
        "hei_Carrier_int6",
        "hei_carrier_LODLights",
        "m24_1_carrier",
        "m24_1_carrier_int1",
        "m24_1_carrier_int2",
        "m24_1_carrier_int3",
        "m24_1_carrier_int4",
        "m24_1_carrier_int5",
        "m24_1_carrier_int6",
        "m24_1_carrier_ladders"
    };

    private Blip[] carrierBlips;

    public CarriersIPLs()
    {
        Tick += OnTick;
        Aborted += OnAborted;

        // The two blips are created once, here, and are removed only by OnAborted.
        carrierBlips = new Blip[2];
        carrierBlips[0] = World.CreateBlip(new Vector3(3067.4f, -4650.11f, 15.26f));
        carrierBlips[1] = World.CreateBlip(new Vector3(-3249.74f, 3867.8f, 15.26f));

        foreach (var blip in carrierBlips)
        {
            blip.Sprite = BlipSprite.NavalCarrier;
            blip.Name = "Aircraft Carrier";
            blip.Color = BlipColor.White;
            blip.IsShortRange = false;
        }
    }

    private void OnTick(object sender, EventArgs e)
    {
        // The whole list is requested again on every tick, so each name is requested 300 times
        // before the handler detaches.
        foreach (string ipl in ipls)
        {
            Function.Call(Hash.REQUEST_IPL, ipl);
            Function.Call<bool>(Hash.IS_IPL_ACTIVE, ipl);
        }

        loadCounter++;

        // At 300 ticks this runs once, since unsubscribing stops further calls; the IPLs stay
        // requested and the blips stay until the script is aborted.
        if (loadCounter >= maxLoadFrames)
        {
            Tick -= OnTick;
        }
    }

    private void OnAborted(object sender, EventArgs e)
    {
        foreach (var blip in carrierBlips)
        {
            // Guards against a blip already removed elsewhere before the abort.
            if (blip.Exists())
            {
                blip.Delete();
            }
        }
    }
}
