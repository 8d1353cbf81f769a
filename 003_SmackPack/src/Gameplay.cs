/*
 * Records one game session. The constructor that takes a game number stamps the current local time
 * and its UTC equivalent, the OS version string, a license flag, and a serial. The license flag is
 * the inverse of the controller's trial-mode check, and the serial is copied from a static value
 * that the static constructor sets once. The parameterless constructor leaves every field at its
 * default.
 */
using SmackPack;
using System;


public class Gameplay
{
	private static string serialStatic;

	private DateTime datetimeField;

	private DateTime datetimelocalField;

	private int gameField;

	private string platformField;

	private string serialField;

	private bool licenseField;

	static Gameplay()
	{
        InitSerial();
	}

    private static void InitSerial()
    {
        serialStatic = "Xbox360";
    }


    public Gameplay()
	{
	}


	public Gameplay(int game)
	{
        this.game = game;
		datetimelocal = DateTime.Now;
		// Subtracting the Millisecond component drops the whole milliseconds, so 12:00:05.437
		// becomes 12:00:05.000 plus any sub-millisecond ticks. The UTC value is derived after
		// this, so both fields agree.
		datetimelocal = datetimelocal.AddMilliseconds(-datetimelocal.Millisecond);
		datetime = datetimelocal.ToUniversalTime();
		license = !Controller.IsTrialMode();
		platform = Environment.OSVersion.ToString();
		serial = serialStatic;
	}

	public DateTime datetime
	{
		get
		{
			return datetimeField;
		}
		set
		{
			datetimeField = value;
		}
	}

	public DateTime datetimelocal
	{
		get
		{
			return datetimelocalField;
		}
		set
		{
			datetimelocalField = value;
		}
	}

	public int game
	{
		get
		{
			return gameField;
		}
		set
		{
			gameField = value;
		}
	}

	public string platform
	{
		get
		{
			return platformField;
		}
		set
		{
			platformField = value;
		}
	}

	public string serial
	{
		get
		{
			return serialField;
		}
		set
		{
			serialField = value;
		}
	}

	public bool license
	{
		get
		{
			return licenseField;
		}
		set
		{
			licenseField = value;
		}
	}
}
