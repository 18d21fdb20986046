// Stand-in for the outside formula validator that MandatoryValidation runs as
// `java -jar validator.jar "<base64 JSON>"`. It checks the mandatory rules in formulaFilePath against
// the facts of the OIM (xBRL-JSON) file and writes the result file that the program reads.
import com.google.gson.Gson;
import com.google.gson.JsonArray;
import com.google.gson.JsonElement;
import com.google.gson.JsonObject;
import com.google.gson.JsonParser;
import java.io.File;
import java.io.IOException;
import java.nio.charset.StandardCharsets;
import java.nio.file.Files;
import java.nio.file.Path;
import java.nio.file.Paths;
import java.time.Instant;
import java.time.LocalDate;
import java.time.ZoneId;
import java.util.Arrays;
import java.util.Base64;

public class Validator {
    public static void main(String[] args) {
        try {
            JsonObject input = JsonParser.parseString(
                    new String(Base64.getDecoder().decode(args[0]), StandardCharsets.UTF_8)).getAsJsonObject();
            LocalDate start = toDate(input.get("startDateInLong").getAsLong());
            LocalDate end = toDate(input.get("endDateInLong").getAsLong());
            Path oim = Paths.get(input.get("oimJsonAbsolutePath").getAsString());
            JsonObject facts = readJson(oim).getAsJsonObject().getAsJsonObject("facts");

            File[] ruleFiles = new File(input.get("formulaFilePath").getAsString()).listFiles();
            if (ruleFiles == null) {
                throw new IOException("formulaFilePath is not a readable folder");
            }
            Arrays.sort(ruleFiles);
            JsonArray failed = new JsonArray();
            for (File ruleFile : ruleFiles) {
                for (JsonElement element : readJson(ruleFile.toPath()).getAsJsonArray()) {
                    JsonObject rule = element.getAsJsonObject();
                    if (!holds(rule.get("concept").getAsString(), facts, start, end)) {
                        JsonObject entry = rule.deepCopy();
                        entry.add("returnCode", input.get("returnCode"));
                        failed.add(entry);
                    }
                }
            }

            JsonObject result = new JsonObject();
            result.addProperty("resultStatusCode", failed.size() == 0 ? "0" : "1");
            result.addProperty("resultStatusMessage", failed.size() == 0 ? "SUCCESS" : "FAILED");
            result.add("failedFormulaList", failed);
            // The result file's name is the one MandatoryValidation derives from the OIM file's name.
            String oimName = oim.getFileName().toString();
            String name = oimName.contains("OIM.json") ? oimName.replace("OIM.json", "FORMULA_DETAIL.json")
                    : oimName.replaceFirst("\\.[^.]*$", "") + "_FORMULA_DETAIL.json";
            Files.write(Paths.get(input.get("resultOutputPath").getAsString(), name),
                    new Gson().toJson(result).getBytes(StandardCharsets.UTF_8));
        } catch (Exception e) {
            System.err.println("Validator cannot read its input: " + e);
            System.exit(1);
        }
    }

    // The program sends local midnights as epoch milliseconds, so they are read in this machine's zone.
    static LocalDate toDate(long epochMillis) {
        return Instant.ofEpochMilli(epochMillis).atZone(ZoneId.systemDefault()).toLocalDate();
    }

    static JsonElement readJson(Path path) throws IOException {
        return JsonParser.parseString(new String(Files.readAllBytes(path), StandardCharsets.UTF_8));
    }

    // A rule holds when a fact of its concept has a non-empty value and a period date (an instant, or
    // the end of a start/end pair) from the start date to the end date.
    static boolean holds(String concept, JsonObject facts, LocalDate start, LocalDate end) {
        for (String id : facts.keySet()) {
            JsonObject fact = facts.getAsJsonObject(id);
            JsonObject dimensions = fact.getAsJsonObject("dimensions");
            JsonElement value = fact.get("value");
            if (!concept.equals(dimensions.get("concept").getAsString())
                    || value == null || value.isJsonNull() || value.getAsString().isEmpty()) {
                continue;
            }
            String[] period = dimensions.get("period").getAsString().split("/");
            LocalDate date = LocalDate.parse(period[period.length - 1].substring(0, 10));
            if (!date.isBefore(start) && !date.isAfter(end)) {
                return true;
            }
        }
        return false;
    }
}
