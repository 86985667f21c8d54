// Stands in for the editor menu that ran Sy.SyConfig.Convert ("Convert config file"): it encrypts
// each plain config source in Assets/SollevikSDK/Config (Production.json) into
// Assets/SollevikSDK/Config/Resources/Config with the project's own Convert and SyEncrypt.
// Run from src/ after editing a source:  dotnet run --file Assets/SollevikSDK/Editor/ConvertConfig.cs
// (not part of the game build: src/Game.csproj leaves Assets/** out).
#:project ../../../Game.csproj
#:property NoWarn=SYSLIB0022;SYSLIB0041;SYSLIB0060

Sy.SyConfig.Convert();
