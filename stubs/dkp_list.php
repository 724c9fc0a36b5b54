-- Stand-in for the guild DKP site's dkp_list.php: a small sample DKP list, served over HTTP by
-- python3 -m http.server --bind 127.0.0.1 --directory stubs 8000
Nurfed_DKPPlayers = {
	["Aldric"] = 152,
	["Brenna"] = 87,
	["Corvin"] = 230,
	["Dalia"] = 45,
}
