// placeholder until the stand-in service is written
var app = Microsoft.AspNetCore.Builder.WebApplication.Create(args);
app.Run();
