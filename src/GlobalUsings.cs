global using Furion;
global using Furion.Localization;
