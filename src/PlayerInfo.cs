/*
 * Draws a player's info banner: a team background, a team icon, a coin icon and right-aligned
 * labels for the name and the coins. The background sits in its own container, so Updateside can
 * flip it vertically while the icons and text stay upright. Update swaps the sprites, text and
 * colours for the given player and team.
 */
using System;
using UnityEngine;

public class PlayerInfo : FContainer
{
	FSprite background;
	FSprite teamicon;
	
	FDFontLabel txtcoins;
	FDFontLabel txtplayer;
	
	FContainer bgcontainer = new FContainer();
	FContainer txtcontainer = new FContainer();
	
	FContainer container = new FContainer();
	
	public PlayerInfo()
	{
		background = new FSprite("bgteaminfo-allied.png");
		background.Mirror = true;
		// Anchoring at the bottom-left corner makes the child positions below measure from that
		// corner.
		background.anchorX = 0;
		background.anchorY = 0;
		background.scale = 0.5f;
		bgcontainer.AddChild(background);
		
		AddChild(bgcontainer);
		
		teamicon = new FSprite("army-allied.png");
		teamicon.x = 61f * Main.Instance.SpriteScale;
		teamicon.y = 38f * Main.Instance.SpriteScale;
		teamicon.scale = 0.5f;
		container.AddChild(teamicon);
		
		FSprite coinui = new FSprite("coinui.png");
		coinui.x = 224f * Main.Instance.SpriteScale;
		coinui.y = background.GetHeight() - 15f * Main.Instance.SpriteScale;
		container.AddChild(coinui);
		
		txtcoins = new FDFontLabel(Main.Instance.MainFont, "COINS", 24f * Main.Instance.FontScale);
		txtcoins.alignment = FLabelAlignment.Right;
		txtcoins.x = background.GetWidth() - 50f * Main.Instance.SpriteScale;
		txtcoins.y = background.GetHeight() - 15f * Main.Instance.SpriteScale;
		txtcontainer.AddChild(txtcoins);
		
		
		txtplayer = new FDFontLabel(Main.Instance.MainFont, "PLAYER", 24f * Main.Instance.FontScale);
		txtplayer.alignment = FLabelAlignment.Right;
		txtplayer.x = background.GetWidth() - 10f * Main.Instance.SpriteScale;
		txtplayer.y = background.GetHeight() / 2 - 5f * Main.Instance.SpriteScale;
		txtcontainer.AddChild(txtplayer);
		
		container.AddChild(txtcontainer);
		
		AddChild(container);
	}
	
	public float Width
	{
		get
		{
			return background.GetWidth();
		}
	}
	
	public float Height
	{
		get
		{
			return background.GetHeight();
		}
	}
	
	public void Updateside(bool up)
	{
		// Worked case with Height 100 and SpriteScale 1: up moves the banner to y -44 with normal
		// orientation. Down mirrors the background container with scaleY -1, moves the content to
		// -110 so it sits over the flipped background, and moves the banner to y 44.
		if(up)
		{
			y = -(Height / 2 - 6f * Main.Instance.SpriteScale);
			bgcontainer.scaleY = 1;
			container.y = 0;
		}
		else
		{
			bgcontainer.scaleY = -1;
			container.y = -background.GetHeight() - 10f * Main.Instance.SpriteScale;
			y = Height / 2 - 6f * Main.Instance.SpriteScale;
		}
	}
	
	public void Update (string playername, string credits, Team t)
	{
		// Sprite names come from the team name in lowercase, so each Team value needs matching
		// "army-" and "bgteaminfo-" images.
		teamicon.ChangeElement("army-" + t.ToString().ToLower() + ".png");
		background.ChangeElement("bgteaminfo-" + t.ToString().ToLower() + ".png");
		
		txtplayer.text = playername.Clamp(24, "...");
		txtcoins.text = credits;
		
		// Neutral uses the fixed text colour RGB 85, 64, 47 instead of white for both labels.
		if(t == Team.Neutral)
		{
			txtplayer.color = new Color(85f / 255f, 64f / 255f, 47f / 255f);
			txtcoins.color = new Color(85f / 255f, 64f / 255f, 47f / 255f);
		}
		else
		{
			txtplayer.color = Color.white;
			txtcoins.color = Color.white;
		}
	}
}
