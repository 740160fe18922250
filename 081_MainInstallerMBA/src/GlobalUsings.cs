// The wizard's files use the installer engine's AppRuntime (072 RenmeNo.Modules) by its plain name.
global using RenmeNo.Modules;
